// Stands in for the Actipro WPF ribbon controls (ActiproSoftware.Windows.Controls.Ribbon.Controls
// and .Controls.Primitives). Only what src/ uses: buttons raise Click and execute their command,
// popup and split buttons open their popup content, galleries show their items and execute their
// command with the chosen one. Controls are enabled while their command can run; buttons show the
// checked state and combo boxes the value the command's handler reports. Buttons and combo boxes
// offer the ribbon's quick-access toolbar menu on a right click. The visuals are plain.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon.UI;
using ActiproSoftware.Windows.DocumentManagement;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives
{
	/// <summary>Base of the ribbon's command controls: an id and a label; the control is enabled while its command can run.</summary>
	public class ControlBase : Control
	{
		/// <summary>Identifies <see cref="Label"/>.</summary>
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(ControlBase), new FrameworkPropertyMetadata(null));

		/// <summary>Kept so the weakly held handler lives as long as the control.</summary>
		private readonly EventHandler mCanExecuteChanged;
		private bool mCanExecute = true;

		static ControlBase()
		{
			// Transparent rather than none, so the whole face of the control takes the mouse.
			BackgroundProperty.OverrideMetadata(typeof(ControlBase), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Transparent));
		}

		/// <summary>Creates a control that follows the CanExecute of its command.</summary>
		public ControlBase()
		{
			mCanExecuteChanged = (s, e) => OnCanExecuteChanged();
		}

		/// <summary>The id that identifies the control on the quick-access toolbar.</summary>
		public string Id { get; set; }

		/// <summary>The text shown on the control.</summary>
		public string Label
		{
			get { return (string)GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}

		/// <inheritdoc/>
		protected override bool IsEnabledCore
		{
			get { return base.IsEnabledCore && mCanExecute; }
		}

		/// <summary>Follows the CanExecuteChanged of a new command.</summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == RibbonControlService.CommandProperty) FollowCommand(e, mCanExecuteChanged);
		}

		/// <summary>Offers the ribbon's quick-access toolbar menu.</summary>
		protected override void OnContextMenuOpening(ContextMenuEventArgs e)
		{
			base.OnContextMenuOpening(e);
			global::ActiproSoftware.Windows.Controls.Ribbon.Ribbon.SetQuickAccessToolBarMenu(this);
		}

		/// <summary>Called when the command may have changed whether it can run; asks it again.</summary>
		protected virtual void OnCanExecuteChanged()
		{
			UpdateCanExecute(this);
		}

		/// <summary>Asks the command whether it can run with the control's parameter on <paramref name="target"/>; the control is enabled when it can.</summary>
		internal void UpdateCanExecute(IInputElement target)
		{
			mCanExecute = CanExecute(RibbonControlService.GetCommand(this), RibbonControlService.GetCommandParameter(this), target);
			CoerceValue(IsEnabledProperty);
		}

		/// <summary>Moves <paramref name="handler"/> from the old command's CanExecuteChanged to the new one's and calls it once.</summary>
		internal static void FollowCommand(DependencyPropertyChangedEventArgs e, EventHandler handler)
		{
			ICommand oldCommand = e.OldValue as ICommand, newCommand = e.NewValue as ICommand;
			if (oldCommand != null) oldCommand.CanExecuteChanged -= handler;
			if (newCommand != null) newCommand.CanExecuteChanged += handler;
			handler(null, EventArgs.Empty);
		}

		/// <summary>Whether <paramref name="command"/> can run with <paramref name="parameter"/> on <paramref name="target"/>; true without a command.</summary>
		internal static bool CanExecute(ICommand command, object parameter, IInputElement target)
		{
			RoutedCommand routed = command as RoutedCommand;
			return command == null || (routed != null ? routed.CanExecute(parameter, target) : command.CanExecute(parameter));
		}

		/// <summary>Executes <paramref name="command"/> with <paramref name="parameter"/> on <paramref name="target"/> if it can run.</summary>
		internal static void ExecuteCommand(ICommand command, object parameter, IInputElement target)
		{
			if (command == null || !CanExecute(command, parameter, target)) return;
			RoutedCommand routed = command as RoutedCommand;
			if (routed != null) routed.Execute(parameter, target);
			else command.Execute(parameter);
		}

		/// <summary>
		/// Hands the chosen <paramref name="item"/> to a value <paramref name="parameter"/> with <paramref name="action"/>, then
		/// executes <paramref name="command"/> with the parameter, or with the item itself when there is no parameter.
		/// </summary>
		internal static void ExecuteCommand(ICommand command, object parameter, object item, ValueCommandParameterAction action, IInputElement target)
		{
			IValueCommandParameter valueParameter = parameter as IValueCommandParameter;
			if (valueParameter != null) valueParameter.SetChosenValue(item, action);
			ExecuteCommand(command, parameter ?? item, target);
		}
	}

	/// <summary>Base of the galleries: a list of items; choosing one executes the command with it.</summary>
	public class GalleryBase : ItemsControl
	{
		/// <summary>Identifies whether hovering previews an item.</summary>
		public static readonly DependencyProperty IsPreviewEnabledProperty = DependencyProperty.Register("IsPreviewEnabled", typeof(bool), typeof(GalleryBase), new FrameworkPropertyMetadata(true));

		/// <summary>Identifies <see cref="Command"/>.</summary>
		public static readonly DependencyProperty CommandProperty = RibbonControlService.CommandProperty.AddOwner(typeof(GalleryBase));

		/// <summary>Identifies <see cref="CommandParameter"/>.</summary>
		public static readonly DependencyProperty CommandParameterProperty = RibbonControlService.CommandParameterProperty.AddOwner(typeof(GalleryBase));

		static GalleryBase()
		{
			FrameworkElementFactory panel = new FrameworkElementFactory(typeof(WrapPanel));
			ItemsPanelProperty.OverrideMetadata(typeof(GalleryBase), new FrameworkPropertyMetadata(new ItemsPanelTemplate(panel)));
		}

		/// <summary>The command executed when an item is chosen.</summary>
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// The parameter passed to <see cref="Command"/>; a <see cref="ValueCommandParameter{T}"/> gets the
		/// chosen item as its value. Without a parameter the item itself is passed.
		/// </summary>
		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		/// <summary>Chooses the item under the mouse.</summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			DependencyObject source = e.OriginalSource as DependencyObject;
			DependencyObject container = source == null ? null : ContainerFromElement(source);
			if (container == null) return;
			object item = ItemContainerGenerator.ItemFromContainer(container);
			if (item == DependencyProperty.UnsetValue) item = container;
			ControlBase.ExecuteCommand(Command, CommandParameter, item, ValueCommandParameterAction.Execute, this);
			e.Handled = true;
			PopupButton owner = findPopupButton(this);
			if (owner != null) owner.IsPopupOpen = false;
		}

		private static PopupButton findPopupButton(DependencyObject d)
		{
			while (d != null && !(d is PopupButton)) d = LogicalTreeHelper.GetParent(d);
			return (PopupButton)d;
		}
	}

	/// <summary>The quick-access toolbar: a row of items.</summary>
	public class QuickAccessToolBar : ItemsControl
	{
		static QuickAccessToolBar()
		{
			ItemsPanelProperty.OverrideMetadata(typeof(QuickAccessToolBar), new FrameworkPropertyMetadata(global::ActiproSoftware.Windows.Controls.Ribbon.StandInTemplates.HorizontalItemsPanel()));
		}
	}
}

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
	/// <summary>Data of a button's <see cref="Button.Click"/>.</summary>
	public class ExecuteRoutedEventArgs : RoutedEventArgs
	{
		/// <summary>Creates the data for <paramref name="source"/>.</summary>
		public ExecuteRoutedEventArgs(object source) : base(null, source) { }
	}

	/// <summary>
	/// A button that raises <see cref="Click"/> and then executes its command. With a checkable
	/// parameter it shows the checked state the command's handler reports.
	/// </summary>
	public class Button : ControlBase
	{
		/// <summary>Identifies <see cref="Command"/>.</summary>
		public static readonly DependencyProperty CommandProperty = RibbonControlService.CommandProperty.AddOwner(typeof(Button));

		/// <summary>Identifies <see cref="CommandParameter"/>.</summary>
		public static readonly DependencyProperty CommandParameterProperty = RibbonControlService.CommandParameterProperty.AddOwner(typeof(Button));

		static Button()
		{
			TemplateProperty.OverrideMetadata(typeof(Button), new FrameworkPropertyMetadata(global::ActiproSoftware.Windows.Controls.Ribbon.StandInTemplates.Label(typeof(Button), string.Empty)));
			FocusableProperty.OverrideMetadata(typeof(Button), new FrameworkPropertyMetadata(true));
		}

		/// <summary>Creates a button without a command.</summary>
		public Button() { }

		/// <summary>Creates a button that executes <paramref name="command"/>.</summary>
		public Button(ICommand command)
		{
			Command = command;
		}

		/// <summary>Raised when the button is clicked, before its command runs.</summary>
		public event EventHandler<ExecuteRoutedEventArgs> Click;

		/// <summary>The command executed on click.</summary>
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>The parameter passed to <see cref="Command"/>.</summary>
		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		/// <summary>The element a routed command is executed on; the button when null.</summary>
		public IInputElement CommandTarget { get; set; }

		/// <summary>Raises <see cref="Click"/>, then, unless a handler marked it handled, executes <see cref="Command"/> with <see cref="CommandParameter"/>.</summary>
		private void performClick()
		{
			EventHandler<ExecuteRoutedEventArgs> handler = Click;
			ExecuteRoutedEventArgs args = new ExecuteRoutedEventArgs(this);
			if (handler != null) handler(this, args);
			if (!args.Handled) ExecuteCommand(Command, CommandParameter, CommandTarget ?? this);
		}

		/// <summary>Asks the command on <see cref="CommandTarget"/> and shows the checked state its handler puts in a checkable parameter.</summary>
		protected override void OnCanExecuteChanged()
		{
			ICheckableCommandParameter checkable = CommandParameter as ICheckableCommandParameter;
			if (checkable != null) checkable.Handled = false;
			UpdateCanExecute(CommandTarget ?? this);
			if (checkable != null) Background = checkable.Handled && checkable.IsChecked == true ? System.Windows.Media.Brushes.LightSteelBlue : System.Windows.Media.Brushes.Transparent;
		}

		/// <inheritdoc/>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			CaptureMouse();
			e.Handled = true;
		}

		/// <inheritdoc/>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (IsMouseCaptured)
			{
				ReleaseMouseCapture();
				if (IsMouseOver) performClick();
				e.Handled = true;
			}
		}

		/// <inheritdoc/>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Key == Key.Enter || e.Key == Key.Space)
			{
				performClick();
				e.Handled = true;
			}
		}
	}

	/// <summary>A button that opens <see cref="PopupContent"/> in a popup.</summary>
	public class PopupButton : ControlBase
	{
		/// <summary>Identifies <see cref="Command"/>.</summary>
		public static readonly DependencyProperty CommandProperty = RibbonControlService.CommandProperty.AddOwner(typeof(PopupButton));

		/// <summary>Identifies <see cref="PopupContent"/>.</summary>
		public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(object), typeof(PopupButton),
			new FrameworkPropertyMetadata(null, (d, e) => ((PopupButton)d).onPopupContentChanged(e.NewValue)));

		/// <summary>Identifies <see cref="IsPopupOpen"/>.</summary>
		public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(PopupButton),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PopupButton)d).onIsPopupOpenChanged((bool)e.NewValue)));

		/// <summary>Identifies <see cref="PopupOpening"/>.</summary>
		public static readonly RoutedEvent PopupOpeningEvent = EventManager.RegisterRoutedEvent("PopupOpening", RoutingStrategy.Bubble, typeof(EventHandler<CancelRoutedEventArgs>), typeof(PopupButton));

		/// <summary>Identifies <see cref="PopupClosed"/>.</summary>
		public static readonly RoutedEvent PopupClosedEvent = EventManager.RegisterRoutedEvent("PopupClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupButton));

		private readonly Popup mPopup = new Popup();

		static PopupButton()
		{
			TemplateProperty.OverrideMetadata(typeof(PopupButton), new FrameworkPropertyMetadata(global::ActiproSoftware.Windows.Controls.Ribbon.StandInTemplates.Label(typeof(PopupButton), " \u25BE")));
		}

		/// <summary>Creates a popup button.</summary>
		public PopupButton()
		{
			mPopup.PlacementTarget = this;
			mPopup.Placement = PlacementMode.Bottom;
			mPopup.StaysOpen = false;
			mPopup.Closed += (s, e) => IsPopupOpen = false;
			AddLogicalChild(mPopup);
		}

		/// <summary>Raised before the popup opens.</summary>
		public event EventHandler<CancelRoutedEventArgs> PopupOpening
		{
			add { AddHandler(PopupOpeningEvent, value); }
			remove { RemoveHandler(PopupOpeningEvent, value); }
		}

		/// <summary>Raised after the popup has closed.</summary>
		public event RoutedEventHandler PopupClosed
		{
			add { AddHandler(PopupClosedEvent, value); }
			remove { RemoveHandler(PopupClosedEvent, value); }
		}

		/// <summary>The command of the button.</summary>
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>What the popup shows.</summary>
		public object PopupContent
		{
			get { return GetValue(PopupContentProperty); }
			set { SetValue(PopupContentProperty, value); }
		}

		/// <summary>Whether the popup is open.</summary>
		public bool IsPopupOpen
		{
			get { return (bool)GetValue(IsPopupOpenProperty); }
			set { SetValue(IsPopupOpenProperty, value); }
		}

		/// <inheritdoc/>
		protected override IEnumerator LogicalChildren
		{
			get { return new object[] { mPopup }.GetEnumerator(); }
		}

		/// <summary>Opens or closes the popup.</summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			IsPopupOpen = !IsPopupOpen;
			e.Handled = true;
		}

		private void onPopupContentChanged(object content)
		{
			UIElement element = content as UIElement;
			mPopup.Child = element ?? (content == null ? null : new ContentPresenter { Content = content });
		}

		private void onIsPopupOpenChanged(bool open)
		{
			if (open)
			{
				RaiseEvent(new CancelRoutedEventArgs(PopupOpeningEvent));
				mPopup.IsOpen = true;
			}
			else
			{
				mPopup.IsOpen = false;
				RaiseEvent(new RoutedEventArgs(PopupClosedEvent, this));
			}
		}
	}

	/// <summary>A popup button whose main part executes its command; the arrow part opens the popup.</summary>
	public class SplitButton : PopupButton
	{
		/// <summary>Width of the arrow part at the right edge.</summary>
		private const double ArrowWidth = 14;

		/// <summary>Opens the popup from the arrow part, otherwise executes the command.</summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (e.GetPosition(this).X >= ActualWidth - ArrowWidth)
			{
				base.OnMouseLeftButtonUp(e);
				return;
			}
			ExecuteCommand(Command, GetValue(RibbonControlService.CommandParameterProperty), this);
			e.Handled = true;
		}
	}

	/// <summary>A labelled group of controls on a tab.</summary>
	public class Group : ItemsControl
	{
		/// <summary>Identifies <see cref="Label"/>.</summary>
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(Group), new FrameworkPropertyMetadata(null));

		static Group()
		{
			ItemsPanelProperty.OverrideMetadata(typeof(Group), new FrameworkPropertyMetadata(global::ActiproSoftware.Windows.Controls.Ribbon.StandInTemplates.HorizontalItemsPanel()));
		}

		/// <summary>The group's caption.</summary>
		public string Label
		{
			get { return (string)GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}
	}

	/// <summary>A ribbon tab holding groups.</summary>
	public class Tab : ItemsControl
	{
		/// <summary>Identifies <see cref="Label"/>.</summary>
		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(Tab), new FrameworkPropertyMetadata(null));

		static Tab()
		{
			ItemsPanelProperty.OverrideMetadata(typeof(Tab), new FrameworkPropertyMetadata(global::ActiproSoftware.Windows.Controls.Ribbon.StandInTemplates.HorizontalItemsPanel()));
		}

		/// <summary>The tab's header text.</summary>
		public string Label
		{
			get { return (string)GetValue(LabelProperty); }
			set { SetValue(LabelProperty, value); }
		}

		/// <summary>The contextual group the tab belongs to, if any.</summary>
		internal ContextualTabGroup ContextualTabGroup { get; set; }

		/// <summary>Whether the tab belongs to a contextual tab group.</summary>
		public bool IsContextualTab { get { return ContextualTabGroup != null; } }
	}

	/// <summary>Tabs that are shown only while the group is active.</summary>
	public class ContextualTabGroup : Control
	{
		/// <summary>Identifies <see cref="IsActive"/>.</summary>
		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(ContextualTabGroup), new FrameworkPropertyMetadata(false));

		private readonly ObservableCollection<Tab> mItems = new ObservableCollection<Tab>();

		/// <summary>Creates an empty group.</summary>
		public ContextualTabGroup()
		{
			mItems.CollectionChanged += (s, e) =>
			{
				if (e.OldItems != null) foreach (Tab tab in e.OldItems) tab.ContextualTabGroup = null;
				if (e.NewItems != null) foreach (Tab tab in e.NewItems) tab.ContextualTabGroup = this;
			};
		}

		/// <summary>Whether the group's tabs are shown.</summary>
		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}

		/// <summary>The group's tabs.</summary>
		public IList Items { get { return mItems; } }
	}

	/// <summary>A ribbon text box.</summary>
	public class TextBox : System.Windows.Controls.TextBox { }

	/// <summary>
	/// A ribbon combo box; choosing an item executes its command with the item as the value to set.
	/// It is enabled while the command can run and shows the value the command's handler reports.
	/// </summary>
	public class ComboBox : System.Windows.Controls.ComboBox
	{
		/// <summary>Identifies <see cref="Command"/>.</summary>
		public static readonly DependencyProperty CommandProperty = RibbonControlService.CommandProperty.AddOwner(typeof(ComboBox));

		/// <summary>Identifies <see cref="CommandParameter"/>.</summary>
		public static readonly DependencyProperty CommandParameterProperty = RibbonControlService.CommandParameterProperty.AddOwner(typeof(ComboBox));

		/// <summary>Kept so the weakly held handler lives as long as the combo box.</summary>
		private readonly EventHandler mCanExecuteChanged;
		private bool mCanExecute = true;
		/// <summary>Set while the box shows the value a handler reported; that selection runs no command.</summary>
		private bool mShowingValue;

		/// <summary>Creates a combo box that follows the CanExecute of its command.</summary>
		public ComboBox()
		{
			mCanExecuteChanged = (s, e) => updateCanExecute();
		}

		/// <summary>The command executed when an item is chosen.</summary>
		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>The parameter passed to <see cref="Command"/>; a value parameter gets the chosen item to set.</summary>
		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		/// <inheritdoc/>
		protected override bool IsEnabledCore
		{
			get { return base.IsEnabledCore && mCanExecute; }
		}

		/// <summary>Follows the CanExecuteChanged of a new command.</summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == CommandProperty) ControlBase.FollowCommand(e, mCanExecuteChanged);
		}

		/// <summary>Offers the ribbon's quick-access toolbar menu.</summary>
		protected override void OnContextMenuOpening(ContextMenuEventArgs e)
		{
			base.OnContextMenuOpening(e);
			global::ActiproSoftware.Windows.Controls.Ribbon.Ribbon.SetQuickAccessToolBarMenu(this);
		}

		/// <summary>Executes <see cref="Command"/> with the chosen item.</summary>
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			if (!mShowingValue) execute();
		}

		/// <summary>Choosing the item already shown changes no selection; it executes <see cref="Command"/> all the same.</summary>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);
			DependencyObject source = e.OriginalSource as DependencyObject;
			DependencyObject container = source == null ? null : ContainerFromElement(source);
			if (container != null && Equals(ItemContainerGenerator.ItemFromContainer(container), SelectedItem)) execute();
		}

		private void execute()
		{
			if (SelectedItem == null) return;
			ControlBase.ExecuteCommand(Command, CommandParameter, SelectedItem, ValueCommandParameterAction.SetValue, this);
		}

		/// <summary>Asks the command whether it can run and selects the value its handler reports (none when it is not in the list).</summary>
		private void updateCanExecute()
		{
			IValueCommandParameter parameter = CommandParameter as IValueCommandParameter;
			if (parameter != null) parameter.SetChosenValue(SelectedItem, ValueCommandParameterAction.Update);
			mCanExecute = ControlBase.CanExecute(Command, CommandParameter, this);
			CoerceValue(IsEnabledProperty);
			if (parameter == null || !parameter.Handled) return;
			mShowingValue = true;
			SelectedIndex = Items.IndexOf(parameter.UpdatedValue);
			mShowingValue = false;
		}
	}

	/// <summary>A ribbon context menu; a click on a button in it closes it.</summary>
	public class ContextMenu : System.Windows.Controls.ContextMenu
	{
		/// <summary>Creates a menu that closes after a click.</summary>
		public ContextMenu()
		{
			AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((s, e) => IsOpen = false), true);
		}
	}

	/// <summary>A vertical list of ribbon menu items.</summary>
	public class Menu : ItemsControl { }

	/// <summary>A divider between menu items.</summary>
	public class Separator : Control
	{
		static Separator()
		{
			FrameworkElementFactory line = new FrameworkElementFactory(typeof(Border));
			line.SetValue(Border.HeightProperty, 1.0);
			line.SetValue(Border.MarginProperty, new Thickness(2));
			line.SetValue(Border.BackgroundProperty, System.Windows.SystemColors.ControlDarkBrush);
			TemplateProperty.OverrideMetadata(typeof(Separator), new FrameworkPropertyMetadata(new ControlTemplate(typeof(Separator)) { VisualTree = line }));
		}
	}

	/// <summary>A gallery shown in a popup; its items may come from <see cref="CategorizedItemsSource"/>.</summary>
	public class PopupGallery : GalleryBase
	{
		/// <summary>Identifies <see cref="CategorizedItemsSource"/>; the gallery shows its items.</summary>
		public static readonly DependencyProperty CategorizedItemsSourceProperty = DependencyProperty.Register("CategorizedItemsSource", typeof(IEnumerable), typeof(PopupGallery),
			new FrameworkPropertyMetadata(null, (d, e) => ((PopupGallery)d).ItemsSource = (IEnumerable)e.NewValue));

		/// <summary>Identifies the number of columns first shown.</summary>
		public static readonly DependencyProperty InitialColumnCountProperty = DependencyProperty.Register("InitialColumnCount", typeof(int), typeof(PopupGallery), new FrameworkPropertyMetadata(5));

		/// <summary>Identifies the attached category of an item.</summary>
		public static readonly DependencyProperty CategoryProperty = DependencyProperty.RegisterAttached("Category", typeof(string), typeof(PopupGallery), new FrameworkPropertyMetadata(null));

		/// <summary>The source of the gallery's items.</summary>
		public IEnumerable CategorizedItemsSource
		{
			get { return (IEnumerable)GetValue(CategorizedItemsSourceProperty); }
			set { SetValue(CategorizedItemsSourceProperty, value); }
		}

		/// <summary>Sets the category of <paramref name="obj"/>.</summary>
		public static void SetCategory(DependencyObject obj, string value)
		{
			obj.SetValue(CategoryProperty, value);
		}
	}

	/// <summary>A gallery of colours.</summary>
	public class ColorPickerGallery : PopupGallery { }

	/// <summary>The application menu: command items plus additional content.</summary>
	public class ApplicationMenu : ItemsControl
	{
		/// <summary>Identifies <see cref="AdditionalContent"/>.</summary>
		public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof(object), typeof(ApplicationMenu),
			new FrameworkPropertyMetadata(null, (d, e) => ((ApplicationMenu)d).onAdditionalContentChanged(e.OldValue, e.NewValue)));

		/// <summary>Content shown beside the items, such as the recent documents.</summary>
		public object AdditionalContent
		{
			get { return GetValue(AdditionalContentProperty); }
			set { SetValue(AdditionalContentProperty, value); }
		}

		private void onAdditionalContentChanged(object oldValue, object newValue)
		{
			// Shown as the last item so it stays in the menu's logical and visual tree.
			if (oldValue != null) Items.Remove(oldValue);
			if (newValue != null) Items.Add(newValue);
		}
	}

	/// <summary>The list of recent documents; choosing one executes Open with its reference.</summary>
	public class RecentDocumentMenu : ItemsControl
	{
		private readonly RecentDocumentManager mManager = new RecentDocumentManager();

		/// <summary>Creates the menu showing its manager's documents.</summary>
		public RecentDocumentMenu()
		{
			ItemsSource = mManager.Documents;
			DisplayMemberPath = "Location";
		}

		/// <summary>Keeps the documents shown.</summary>
		public RecentDocumentManager Manager { get { return mManager; } }

		/// <summary>Executes <see cref="ApplicationCommands.Open"/> with the chosen document.</summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			DependencyObject source = e.OriginalSource as DependencyObject;
			DependencyObject container = source == null ? null : ContainerFromElement(source);
			IDocumentReference document = container == null ? null : ItemContainerGenerator.ItemFromContainer(container) as IDocumentReference;
			if (document != null)
			{
				ControlBase.ExecuteCommand(ApplicationCommands.Open, document, this);
				e.Handled = true;
			}
		}
	}
}
