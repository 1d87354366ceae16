/*
 * A Button that exposes press and release as events. Platform renderers call SendTouchDown and
 * SendTouchUp, which raise the events only when a handler is attached.
 */
using System;
using Xamarin.Forms;

namespace ellavio.Control
{
    /// <summary>
    /// 按住说话按钮: 平台渲染器在手指按下/抬起时调用 SendTouchDown/SendTouchUp
    /// </summary>
    public class TouchButton : Button
    {
        public event EventHandler TouchDown;
        public event EventHandler TouchUp;

        public void SendTouchDown() => TouchDown?.Invoke(this, EventArgs.Empty);

        public void SendTouchUp() => TouchUp?.Invoke(this, EventArgs.Empty);
    }
}
