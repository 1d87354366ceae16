/*
 * An Image that exposes tap, double tap and long press as events. Platform renderers call the
 * matching Send method after recognising a gesture, and each event is raised only when a handler
 * is attached.
 */
using System;
using Xamarin.Forms;

namespace ellavio.Control
{
    /// <summary>
    /// 可点击/双击/长按的图片: 平台渲染器识别手势后调用 SendClick/SendDoubleClick/SendLongTouch
    /// </summary>
    public class TouchImage : Image
    {
        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event EventHandler LongTouch;

        public void SendClick() => Click?.Invoke(this, EventArgs.Empty);

        public void SendDoubleClick() => DoubleClick?.Invoke(this, EventArgs.Empty);

        public void SendLongTouch() => LongTouch?.Invoke(this, EventArgs.Empty);
    }
}
