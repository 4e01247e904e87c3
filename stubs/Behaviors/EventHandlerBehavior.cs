// Stand-in for the Behaviors.Forms library: a behavior that runs its actions when the named
// event fires on the element it is attached to.
using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.Forms;

namespace Behaviors
{
    [ContentProperty("Actions")]
    public class EventHandlerBehavior : Behavior<VisualElement>
    {
        private VisualElement _element;
        private EventInfo _event;
        private Delegate _handler;

        public string EventName { get; set; }

        public List<InvokeCommandAction> Actions { get; } = new List<InvokeCommandAction>();

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _element = bindable;
            _element.BindingContextChanged += OnElementBindingContextChanged;
            OnElementBindingContextChanged(bindable, EventArgs.Empty);

            _event = bindable.GetType().GetRuntimeEvent(EventName);
            var method = typeof(EventHandlerBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            _handler = method.CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            if (_event != null)
            {
                _event.RemoveEventHandler(bindable, _handler);
            }
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            _element = null;
            _event = null;
            _handler = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnElementBindingContextChanged(object sender, EventArgs e)
        {
            foreach (var action in Actions)
            {
                action.BindingContext = _element.BindingContext;
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
            {
                action.Execute();
            }
        }
    }
}
