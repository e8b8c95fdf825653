// Stand-in for the host's shared UI helpers: display names from resources, localized captions,
// teardown tied to a components container, and data binding helpers.
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TallaRen.Timex.Shared.CommonClasses
{
    /// <summary>
    /// A display name read from the resources of the assembly that holds the given type: the
    /// string under the given name in the first resource file that has one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DXDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly Type resourceSource;
        private readonly string resourceName;

        public DXDisplayNameAttribute(Type resourceSource, string resourceName)
        {
            this.resourceSource = resourceSource;
            this.resourceName = resourceName;
        }

        public override string DisplayName =>
            resourceSource.Assembly.GetManifestResourceNames()
                .Where(name => name.EndsWith(".resources", StringComparison.Ordinal))
                .Select(name => new ResourceManager(name.Substring(0, name.Length - ".resources".Length), resourceSource.Assembly).GetString(resourceName))
                .FirstOrDefault(text => text != null) ?? resourceName;
    }

    public static class LocalizerUIHelper
    {
        /// <summary>Sets the captions of a page for the current UI culture.</summary>
        public static void Create(ref IContainer components, Action setupUI)
        {
            components ??= new Container();
            setupUI();
        }
    }

    public static class DisposableComponent
    {
        /// <summary>Disposes the item together with the container, which is made if there is none.</summary>
        public static void ToContainer(this IDisposable disposable, ref IContainer components)
        {
            components ??= new Container();
            components.Add(new Holder(disposable));
        }

        private sealed class Holder : Component
        {
            private readonly IDisposable disposable;

            public Holder(IDisposable disposable) => this.disposable = disposable;

            protected override void Dispose(bool disposing)
            {
                if (disposing) disposable.Dispose();
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Two-way binding between a control's property and a property of an object that raises
    /// PropertyChanged: the control shows the object's value at once and whenever it changes, and
    /// an edit in the control is written back on its XxxChanged event (OnPropertyChanged) or when
    /// the control is validated.
    /// </summary>
    public static class BindingEx
    {
        private static readonly ConditionalWeakTable<Control, IDisposable> EditValueBindings = new ConditionalWeakTable<Control, IDisposable>();

        /// <summary>Binds a control's property to a property of source; disposing the result removes the binding.</summary>
        public static IDisposable Bind<TControl, TSource>(this TControl control, Expression<Func<TControl, object>> controlProperty,
            TSource source, Expression<Func<TSource, object>> sourceProperty, DataSourceUpdateMode mode) where TControl : Control =>
            new TwoWayBinding(control, MemberName(controlProperty), source, MemberName(sourceProperty), mode);

        /// <summary>Binds the editor's EditValue to a property of source, in place of any binding it had.</summary>
        public static void Redefine<TSource>(this ControlBindingsCollection bindings, TSource source, Expression<Func<TSource, object>> sourceProperty,
            DataSourceUpdateMode mode)
        {
            Control control = bindings.Control;
            if (EditValueBindings.TryGetValue(control, out IDisposable old))
            {
                old.Dispose();
                EditValueBindings.Remove(control);
            }

            EditValueBindings.Add(control, new TwoWayBinding(control, "EditValue", source, MemberName(sourceProperty), mode));
        }

        private static string MemberName(LambdaExpression expression)
        {
            Expression body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }

        private sealed class TwoWayBinding : IDisposable
        {
            private readonly Control control;
            private readonly PropertyInfo controlProperty;
            private readonly object source;
            private readonly PropertyInfo sourceProperty;
            private readonly EventInfo changed;

            public TwoWayBinding(Control control, string controlPropertyName, object source, string sourcePropertyName, DataSourceUpdateMode mode)
            {
                this.control = control;
                this.source = source;
                controlProperty = control.GetType().GetProperty(controlPropertyName);
                sourceProperty = source.GetType().GetProperty(sourcePropertyName);
                changed = mode == DataSourceUpdateMode.OnPropertyChanged
                    ? control.GetType().GetEvent(controlPropertyName + "Changed")
                    : typeof(Control).GetEvent(nameof(Control.Validated));
                changed.AddEventHandler(control, (EventHandler)OnControlChanged);
                ((INotifyPropertyChanged)source).PropertyChanged += OnSourceChanged;
                controlProperty.SetValue(control, sourceProperty.GetValue(source));
            }

            public void Dispose()
            {
                changed.RemoveEventHandler(control, (EventHandler)OnControlChanged);
                ((INotifyPropertyChanged)source).PropertyChanged -= OnSourceChanged;
            }

            private void OnSourceChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == sourceProperty.Name)
                {
                    controlProperty.SetValue(control, sourceProperty.GetValue(source));
                }
            }

            private void OnControlChanged(object sender, EventArgs e)
            {
                object value = controlProperty.GetValue(control);
                Type type = Nullable.GetUnderlyingType(sourceProperty.PropertyType) ?? sourceProperty.PropertyType;
                if (value == null || type.IsInstanceOfType(value))
                    sourceProperty.SetValue(source, value);
                else
                    sourceProperty.SetValue(source, type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type));
            }
        }
    }
}
