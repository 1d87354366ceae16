/*
 * Wraps Xamarin.Forms MessagingCenter so one named object sends, subscribes and unsubscribes under
 * its Name. Delivery matches on sender type and name, so listeners only hear instances of the same
 * class and T that use the same name string. Unsub must receive the same subscriber object that
 * was given to Sub.
 */
using System;
using Xamarin.Forms;

namespace ellavio.Model.Massage
{
    /// <summary>
    /// 全局消息(无参数), 基于MessagingCenter
    /// </summary>
    public class MessageModel
    {
        public string Name { get; private set; }

        public MessageModel(string name)
        {
            Name = name;
        }

        public void Send()
        {
            MessagingCenter.Send(this, Name);
        }

        public void Sub(object subscriber, Action<MessageModel> callback)
        {
            MessagingCenter.Subscribe(subscriber, Name, callback);
        }

        public void Unsub(object subscriber)
        {
            MessagingCenter.Unsubscribe<MessageModel>(subscriber, Name);
        }
    }

    /// <summary>
    /// 全局消息(带参数), 基于MessagingCenter
    /// </summary>
    public class MessageModel<T>
    {
        public string Name { get; private set; }

        public MessageModel(string name)
        {
            Name = name;
        }

        public void Send(T arg)
        {
            MessagingCenter.Send(this, Name, arg);
        }

        public void Sub(object subscriber, Action<MessageModel<T>, T> callback)
        {
            MessagingCenter.Subscribe(subscriber, Name, callback);
        }

        public void Sub<TArgs>(object subscriber, Action<MessageModel<T>, TArgs> callback)
        {
            MessagingCenter.Subscribe<MessageModel<T>, T>(subscriber, Name, (sender, arg) =>
            {
                // Arguments that are neither TArgs nor null are dropped silently, and a null
                // argument reaches the callback as default(TArgs).
                if (arg is TArgs)
                    callback(sender, (TArgs)(object)arg);
                else if (arg == null)
                    callback(sender, default(TArgs));
            });
        }

        public void Unsub(object subscriber)
        {
            // This removes subscriptions made through both Sub overloads, because Sub<TArgs> also
            // registers with MessageModel<T> and T.
            MessagingCenter.Unsubscribe<MessageModel<T>, T>(subscriber, Name);
        }
    }
}
