/*
 * A grid tile whose child elements, once created from the XAML, take the tile itself as their
 * binding source and show its values. ItemValue goes through the bindable property system so it
 * can be bound from outside. Icon, Text and ShowDots are kept in plain fields and raise
 * PropertyChanged so those children refresh.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Reporter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KpiItem : Grid
    {
        #region Private properties

        /// <summary>
        /// Backing fields for the plain properties, which can raise change notifications but cannot
        /// be binding targets.
        /// </summary>
        private string _icon;
        private string _text;
        private bool _showDots;

        #endregion

        #region Public properties
        /// <summary>
        /// Registered as a bindable property, starting as an empty string, so a binding can set it.
        /// </summary>
        public static readonly BindableProperty ItemValueProperty = BindableProperty.Create(
               propertyName: "ItemValue",
               returnType: typeof(string),
               declaringType: typeof(KpiItem),
               defaultValue: string.Empty);

        public string ItemValue
        {
            get => (string)GetValue(ItemValueProperty);
            set
            {
                SetValue(ItemValueProperty, value);
                OnPropertyChanged(nameof(ItemValueProperty));
            }
        }
        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                // Stored upper-cased, so setting "Sales" reads back as "SALES"; a null value
                // throws here.
                _text = value.ToUpper();
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool ShowDots
        {
            get => _showDots;
            set
            {
                _showDots = value;
                OnPropertyChanged(nameof(ShowDots));
            }
        }

        #endregion

        #region Constructor
        public KpiItem()
        {
            InitializeComponent();
            // The labels in the XAML bind to this tile's own properties; the tile itself keeps
            // its parent's BindingContext, so ItemValue can be bound from outside.
            foreach (var label in Children)
            {
                // This runs after InitializeComponent, because Children is only filled once the
                // XAML has loaded.
                label.BindingContext = this;
            }
        }
        #endregion
    }
}
