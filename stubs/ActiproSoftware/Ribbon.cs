// Stands in for the Actipro WPF ribbon window, ribbon and their services
// (ActiproSoftware.Windows.Controls.Ribbon and .Ribbon.UI). Only what src/ uses; the visuals are
// plain, the quick-access toolbar keeps its items (clones, panels with their children and popup
// content, lists with their items) and round-trips them through a string, and its customize button
// adds or removes the common items; buttons and combo boxes on a tab or on the toolbar offer the
// add/remove, toolbar location and minimize menu on a right click (no add for one already on the
// toolbar); a double-click on a tab header minimizes or restores.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;
using ActiproSoftware.Products.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon.UI;

namespace ActiproSoftware.Windows.Controls.Ribbon
{
	/// <summary>Where the quick-access toolbar sits.</summary>
	public enum QuickAccessToolBarLocation
	{
		/// <summary>Above the ribbon.</summary>
		Top,
		/// <summary>Below the ribbon.</summary>
		Bottom,
		/// <summary>Below the ribbon (same place as <see cref="Bottom"/>).</summary>
		BelowRibbon = Bottom,
	}

	/// <summary>Resource keys of the ribbon's styles.</summary>
	public static class RibbonStyles
	{
		/// <summary>Key of the scroll bar style; the stand-in uses the theme's scroll bar style.</summary>
		public static readonly object ScrollBarKey = typeof(ScrollBar);
	}

	/// <summary>A window that hosts a ribbon and shows the document name in its title.</summary>
	public class RibbonWindow : Window
	{
		/// <summary>The name of the open document, shown as the title.</summary>
		public string DocumentName
		{
			get { return Title; }
			set { Title = value; }
		}
	}

	/// <summary>The ribbon: application menu, tabs and quick-access toolbar.</summary>
	public class Ribbon : Control
	{
		/// <summary>Identifies <see cref="SelectedTab"/>.</summary>
		public static readonly DependencyProperty SelectedTabProperty = DependencyProperty.Register("SelectedTab", typeof(Tab), typeof(Ribbon),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>Identifies <see cref="ApplicationMenu"/>.</summary>
		public static readonly DependencyProperty ApplicationMenuProperty = DependencyProperty.Register("ApplicationMenu", typeof(ApplicationMenu), typeof(Ribbon),
			new FrameworkPropertyMetadata(null, (d, e) => ((Ribbon)d).mMenuButton.PopupContent = e.NewValue));

		/// <summary>Identifies <see cref="IsMinimized"/>.</summary>
		public static readonly DependencyProperty IsMinimizedProperty = DependencyProperty.Register("IsMinimized", typeof(bool), typeof(Ribbon),
			new FrameworkPropertyMetadata(false, (d, e) => ((Ribbon)d).mTabControl.Height = (bool)e.NewValue ? 24 : double.NaN));

		/// <summary>Identifies <see cref="QuickAccessToolBarLocation"/>.</summary>
		public static readonly DependencyProperty QuickAccessToolBarLocationProperty = DependencyProperty.Register("QuickAccessToolBarLocation", typeof(QuickAccessToolBarLocation), typeof(Ribbon),
			new FrameworkPropertyMetadata(QuickAccessToolBarLocation.Top, (d, e) => DockPanel.SetDock(((Ribbon)d).mQatBar, (QuickAccessToolBarLocation)e.NewValue == QuickAccessToolBarLocation.Top ? Dock.Top : Dock.Bottom)));

		/// <summary>Identifies <see cref="SelectedTabChanged"/>.</summary>
		public static readonly RoutedEvent SelectedTabChangedEvent = EventManager.RegisterRoutedEvent("SelectedTabChanged", RoutingStrategy.Bubble,
			typeof(EventHandler<PropertyChangedRoutedEventArgs<Tab>>), typeof(Ribbon));

		private readonly ObservableCollection<Tab> mTabs = new ObservableCollection<Tab>();
		private readonly ObservableCollection<ContextualTabGroup> mContextualTabGroups = new ObservableCollection<ContextualTabGroup>();
		private readonly ObservableCollection<UIElement> mQatCommonItems = new ObservableCollection<UIElement>();
		private readonly ObservableCollection<UIElement> mQatItems = new ObservableCollection<UIElement>();
		private readonly DockPanel mRoot = new DockPanel();
		private readonly PopupButton mMenuButton = new PopupButton { Label = "File" };
		private readonly QuickAccessToolBar mQat = new QuickAccessToolBar();
		private readonly PopupButton mQatCustomizeButton = new PopupButton { Label = string.Empty, ToolTip = "Customize Quick Access Toolbar" };
		private readonly StackPanel mQatBar = new StackPanel { Orientation = Orientation.Horizontal };
		private readonly TabControl mTabControl = new TabControl();

		static Ribbon()
		{
			TemplateProperty.OverrideMetadata(typeof(Ribbon), new FrameworkPropertyMetadata(StandInTemplates.Presenter(typeof(Ribbon), "Root")));
		}

		/// <summary>Creates an empty ribbon.</summary>
		public Ribbon()
		{
			mQat.ItemsSource = mQatItems;
			mQatBar.Children.Add(mQat);
			mQatBar.Children.Add(mQatCustomizeButton);
			mQatCustomizeButton.PopupOpening += (s, e) => mQatCustomizeButton.PopupContent = commonItemsMenu();
			DockPanel.SetDock(mQatBar, Dock.Top);
			DockPanel.SetDock(mMenuButton, Dock.Left);
			mRoot.Children.Add(mQatBar);
			mRoot.Children.Add(mMenuButton);
			mRoot.Children.Add(mTabControl);
			AddLogicalChild(mRoot);
			mTabs.CollectionChanged += onTabsChanged;
			mQatItems.CollectionChanged += onQatItemsChanged;
			mTabControl.SelectionChanged += (s, e) =>
			{
				if (e.OriginalSource == mTabControl) SelectedTab = (mTabControl.SelectedItem as TabItem)?.Content as Tab;
			};
			CommandBindings.Add(new CommandBinding(RibbonCommands.ToggleMinimization, (s, e) => IsMinimized = !IsMinimized));
			CommandBindings.Add(new CommandBinding(RibbonCommands.ToggleQuickAccessToolBarLocation,
				(s, e) => QuickAccessToolBarLocation = QuickAccessToolBarLocation == QuickAccessToolBarLocation.Top ? QuickAccessToolBarLocation.Bottom : QuickAccessToolBarLocation.Top));
			CommandBindings.Add(new CommandBinding(RibbonCommands.AddToQuickAccessToolBar, (s, e) =>
			{
				keepId(e.Parameter);
				UIElement clone = CloneService.CreateClone(e.Parameter) as UIElement;
				if (clone != null) mQatItems.Add(clone);
			}, (s, e) => e.CanExecute = qatItemLike(e.Parameter) == null));
			CommandBindings.Add(new CommandBinding(RibbonCommands.RemoveFromQuickAccessToolBar, (s, e) => mQatItems.Remove(e.Parameter as UIElement)));
		}

		/// <summary>The element tree shown by the template.</summary>
		public object Root { get { return mRoot; } }

		/// <inheritdoc/>
		protected override IEnumerator LogicalChildren
		{
			get { return new object[] { mRoot }.GetEnumerator(); }
		}

		/// <summary>Raised when another tab is selected.</summary>
		public event EventHandler<PropertyChangedRoutedEventArgs<Tab>> SelectedTabChanged
		{
			add { AddHandler(SelectedTabChangedEvent, value); }
			remove { RemoveHandler(SelectedTabChangedEvent, value); }
		}

		/// <summary>The contextual tab groups.</summary>
		public IList ContextualTabGroups { get { return mContextualTabGroups; } }

		/// <summary>The application menu.</summary>
		public ApplicationMenu ApplicationMenu
		{
			get { return (ApplicationMenu)GetValue(ApplicationMenuProperty); }
			set { SetValue(ApplicationMenuProperty, value); }
		}

		/// <summary>The tabs.</summary>
		public Collection<Tab> Tabs { get { return mTabs; } }

		/// <summary>Whether only the tab headers are shown.</summary>
		public bool IsMinimized
		{
			get { return (bool)GetValue(IsMinimizedProperty); }
			set { SetValue(IsMinimizedProperty, value); }
		}

		/// <summary>Items that may be put on the quick-access toolbar, matched by <see cref="ControlBase.Id"/>.</summary>
		public IList QuickAccessToolBarCommonItems { get { return mQatCommonItems; } }

		/// <summary>The items on the quick-access toolbar.</summary>
		public IList QuickAccessToolBarItems { get { return mQatItems; } }

		/// <summary>Where the quick-access toolbar sits.</summary>
		public QuickAccessToolBarLocation QuickAccessToolBarLocation
		{
			get { return (QuickAccessToolBarLocation)GetValue(QuickAccessToolBarLocationProperty); }
			set { SetValue(QuickAccessToolBarLocationProperty, value); }
		}

		/// <summary>The selected tab.</summary>
		public Tab SelectedTab
		{
			get { return (Tab)GetValue(SelectedTabProperty); }
			set { SetValue(SelectedTabProperty, value); }
		}

		/// <summary>The element keyboard routing continues to.</summary>
		public object TargetContentContainer { get; set; }

		/// <inheritdoc/>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == SelectedTabProperty)
			{
				mTabControl.SelectedItem = mTabControl.Items.OfType<TabItem>().FirstOrDefault(i => i.Content == e.NewValue);
				RaiseEvent(new PropertyChangedRoutedEventArgs<Tab>(SelectedTabChangedEvent, (Tab)e.OldValue, (Tab)e.NewValue));
			}
		}

		/// <summary>Writes the ids of the quick-access toolbar items to a string.</summary>
		public string SerializeQuickAccessToolBarItems()
		{
			XElement root = new XElement("QuickAccessToolBarItems",
				mQatItems.Select(i => new XElement("Item", new XAttribute("Id", itemId(i) ?? string.Empty))));
			return root.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// Replaces the quick-access toolbar items with clones of the common items (or, failing that,
		/// of the tab items) whose ids the string names. A string that is not a saved list throws a
		/// <see cref="XamlParseException"/>.
		/// </summary>
		public void DeserializeQuickAccessToolBarItems(string s)
		{
			XElement root;
			try
			{
				root = XElement.Parse(s);
			}
			catch (XmlException ex)
			{
				throw new XamlParseException(ex.Message, ex);
			}
			if (root.Name != "QuickAccessToolBarItems") throw new XamlParseException("Not a quick-access toolbar list.");
			mQatItems.Clear();
			foreach (XElement e in root.Elements("Item"))
			{
				string id = (string)e.Attribute("Id");
				UIElement source = mQatCommonItems.FirstOrDefault(i => itemId(i) == id) ?? tabItems().FirstOrDefault(p => p.Value == id).Key;
				if (source != null)
				{
					keepId(source);
					UIElement clone = CloneService.CreateClone(source) as UIElement;
					if (clone != null) mQatItems.Add(clone);
				}
			}
		}

		/// <summary>The toolbar item with the id of <paramref name="item"/> (a clone of it), or null.</summary>
		private UIElement qatItemLike(object item)
		{
			string id = itemId(item);
			return id == null ? null : mQatItems.FirstOrDefault(i => itemId(i) == id);
		}

		/// <summary>
		/// The menu of the toolbar's customize button: a button for each common item, marked while the
		/// item is on the toolbar, that removes it from the toolbar or adds a clone of it.
		/// </summary>
		private Controls.Menu commonItemsMenu()
		{
			Controls.Menu menu = new Controls.Menu();
			foreach (UIElement item in mQatCommonItems)
			{
				UIElement onQat = qatItemLike(item);
				ControlBase control = item as ControlBase;
				Controls.Button button = new Controls.Button
				{
					CommandTarget = this,
					CommandParameter = onQat ?? item,
					Command = onQat != null ? RibbonCommands.RemoveFromQuickAccessToolBar : RibbonCommands.AddToQuickAccessToolBar,
					Label = (onQat != null ? "\u2713 " : "    ") + (control != null ? control.Label : itemId(item)),
				};
				button.Click += (s, e) => mQatCustomizeButton.IsPopupOpen = false;
				menu.Items.Add(button);
			}
			return menu;
		}

		private static string itemId(object item)
		{
			ControlBase control = item as ControlBase;
			if (control != null) return control.Id;
			FrameworkElement element = item as FrameworkElement;
			return element == null || string.IsNullOrEmpty(element.Name) ? null : element.Name;
		}

		/// <summary>
		/// The elements of the tabs in order, each with its id; one without an id goes by "Item" and its
		/// place among them, which the same tabs give it again after a restart.
		/// </summary>
		private IEnumerable<KeyValuePair<UIElement, string>> tabItems()
		{
			return mTabs.SelectMany(t => descendants(t)).Select((d, i) => new KeyValuePair<UIElement, string>(d, itemId(d) ?? "Item" + i));
		}

		private static IEnumerable<UIElement> descendants(DependencyObject parent)
		{
			foreach (DependencyObject d in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
			{
				if (d is UIElement) yield return (UIElement)d;
				foreach (UIElement child in descendants(d)) yield return child;
			}
		}

		/// <summary>Gives a tab element without an id the one it goes by among the tabs, so that its clone keeps it.</summary>
		private void keepId(object item)
		{
			if (itemId(item) != null) return;
			string id = tabItems().FirstOrDefault(p => p.Key == item).Value;
			ControlBase control = item as ControlBase;
			if (control != null) control.Id = id;
			else if (item is FrameworkElement) ((FrameworkElement)item).Name = id;
		}

		/// <summary>
		/// Gives <paramref name="control"/>, when it is on the quick-access toolbar or on a tab, the menu
		/// the program's edit-box panels build for themselves: remove from (on the toolbar) or add to the
		/// toolbar (left out when a clone of it is there), toolbar location, minimize; it opens on a
		/// greyed control too. Each button sends its command to the control, with the control as the
		/// parameter.
		/// </summary>
		internal static void SetQuickAccessToolBarMenu(FrameworkElement control)
		{
			DependencyObject d = control;
			while (d != null && !(d is Ribbon)) d = LogicalTreeHelper.GetParent(d) ?? (d is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(d) : null);
			Ribbon ribbon = (Ribbon)d;
			if (ribbon == null) return;
			bool onQat = ribbon.mQatItems.Contains(control);
			if (!onQat && !ribbon.tabItems().Any(p => p.Key == control)) return;
			Controls.Menu menu = new Controls.Menu();
			// no add for a tab control already on the toolbar
			if (onQat || ribbon.qatItemLike(control) == null)
			{
				menu.Items.Add(qatMenuButton(onQat ? RibbonCommands.RemoveFromQuickAccessToolBar : RibbonCommands.AddToQuickAccessToolBar, control,
					onQat ? SRName.RibbonRemoveFromQuickAccessToolBarLabel : SRName.RibbonAddToQuickAccessToolBarLabel));
				menu.Items.Add(new Controls.Separator());
			}
			menu.Items.Add(qatMenuButton(RibbonCommands.ToggleQuickAccessToolBarLocation, control,
				ribbon.QuickAccessToolBarLocation == QuickAccessToolBarLocation.Bottom ? SRName.RibbonShowAboveRibbonLabel : SRName.RibbonShowBelowRibbonLabel));
			menu.Items.Add(new Controls.Separator());
			menu.Items.Add(qatMenuButton(RibbonCommands.ToggleMinimization, control, SRName.RibbonMinimizeRibbonLabel));
			Controls.ContextMenu contextMenu = new Controls.ContextMenu { PlacementTarget = control };
			contextMenu.Items.Add(menu);
			control.ContextMenu = contextMenu;
			// greyed controls (Undo with nothing to undo, Paste) offer it too
			ContextMenuService.SetShowOnDisabled(control, true);
		}

		private static Controls.Button qatMenuButton(ICommand command, FrameworkElement control, SRName label)
		{
			return new Controls.Button(command) { CommandParameter = control, CommandTarget = control, Label = SR.GetString(label) };
		}

		private void onTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Old headers let go of their tabs first, so a tab can move to a new header.
			foreach (TabItem item in mTabControl.Items) item.Content = null;
			mTabControl.Items.Clear();
			foreach (Tab tab in mTabs)
			{
				TabItem item = new TabItem { Header = tab.Label, Content = tab };
				// Double-clicking a tab header minimizes or restores the ribbon, so a minimized ribbon can come back.
				item.MouseDoubleClick += (s, a) => IsMinimized = !IsMinimized;
				mTabControl.Items.Add(item);
			}
			if (SelectedTab == null || !mTabs.Contains(SelectedTab)) SelectedTab = mTabs.FirstOrDefault();
		}

		private void onQatItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems == null) return;
			foreach (UIElement clone in e.OldItems.OfType<UIElement>())
			{
				CloneService.NotifyCloneDisposed(clone);
			}
		}
	}

	/// <summary>Control templates of the stand-in, built in code.</summary>
	internal static class StandInTemplates
	{
		/// <summary>A template that shows the element tree held by the control's <paramref name="property"/>.</summary>
		public static ControlTemplate Presenter(Type owner, string property)
		{
			FrameworkElementFactory presenter = new FrameworkElementFactory(typeof(ContentPresenter));
			presenter.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding(property) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
			ControlTemplate template = new ControlTemplate(owner) { VisualTree = presenter };
			template.Seal();
			return template;
		}

		/// <summary>
		/// A template that shows the control's Label followed by <paramref name="suffix"/> on the
		/// control's Background, faded while the control is disabled.
		/// </summary>
		public static ControlTemplate Label(Type owner, string suffix)
		{
			FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
			border.SetValue(Border.PaddingProperty, new Thickness(4, 2, 4, 2));
			border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
			FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
			text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Label") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent, StringFormat = "{0}" + suffix });
			border.AppendChild(text);
			ControlTemplate template = new ControlTemplate(owner) { VisualTree = border };
			template.Triggers.Add(new Trigger { Property = UIElement.IsEnabledProperty, Value = false, Setters = { new Setter(UIElement.OpacityProperty, 0.4) } });
			template.Seal();
			return template;
		}

		/// <summary>An items panel that lays the items out in a row.</summary>
		public static ItemsPanelTemplate HorizontalItemsPanel()
		{
			FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
			panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
			return new ItemsPanelTemplate(panel);
		}
	}
}

namespace ActiproSoftware.Windows.Controls.Ribbon.UI
{
	/// <summary>Makes copies of ribbon controls (for the quick-access toolbar) and reports them.</summary>
	public static class CloneService
	{
		/// <summary>Raised on the original when a clone of it has been made; the item is the clone.</summary>
		public static readonly RoutedEvent CloneCreatedEvent = EventManager.RegisterRoutedEvent("CloneCreated", RoutingStrategy.Bubble,
			typeof(EventHandler<DependencyObjectItemRoutedEventArgs>), typeof(CloneService));

		/// <summary>Raised on the original when a clone of it is dropped; the item is the clone.</summary>
		public static readonly RoutedEvent CloneDisposedEvent = EventManager.RegisterRoutedEvent("CloneDisposed", RoutingStrategy.Bubble,
			typeof(EventHandler<DependencyObjectItemRoutedEventArgs>), typeof(CloneService));

		private static readonly DependencyProperty CloneSourceProperty = DependencyProperty.RegisterAttached("CloneSource", typeof(UIElement), typeof(CloneService));

		/// <summary>
		/// Copies <paramref name="source"/>: through <see cref="ICloneable"/> when it has it, otherwise a
		/// new instance of its type with its name, id, label, text, tag, grid column and command
		/// settings; a list gets its items (or their source) and how they are shown, a popup button a
		/// clone of its popup content, a panel clones of its children (a stack panel its orientation, a
		/// grid its columns). Raises <see cref="CloneCreatedEvent"/> on the source.
		/// </summary>
		public static object CreateClone(object source)
		{
			if (source == null) return null;
			object clone;
			ICloneable cloneable = source as ICloneable;
			if (cloneable != null)
			{
				clone = cloneable.Clone();
			}
			else
			{
				clone = Activator.CreateInstance(source.GetType());
				ItemsControl fromItems = source as ItemsControl, toItems = clone as ItemsControl;
				if (fromItems != null && toItems != null)
				{
					toItems.DisplayMemberPath = fromItems.DisplayMemberPath;
					toItems.ItemTemplate = fromItems.ItemTemplate;
					if (fromItems.ItemsSource != null) toItems.ItemsSource = fromItems.ItemsSource;
					else foreach (object item in fromItems.Items) toItems.Items.Add(item is UIElement ? CreateClone(item) : item);
				}
				FrameworkElement from = source as FrameworkElement, to = clone as FrameworkElement;
				if (from != null && to != null)
				{
					to.Name = from.Name;
					to.Tag = from.Tag;
					to.Width = from.Width;
					Grid.SetColumn(to, Grid.GetColumn(from));
					to.SetValue(RibbonControlService.CommandProperty, from.GetValue(RibbonControlService.CommandProperty));
					to.SetValue(RibbonControlService.CommandParameterProperty, from.GetValue(RibbonControlService.CommandParameterProperty));
				}
				ControlBase fromControl = source as ControlBase, toControl = clone as ControlBase;
				if (fromControl != null && toControl != null)
				{
					toControl.Id = fromControl.Id;
					toControl.Label = fromControl.Label;
				}
				TextBlock fromText = source as TextBlock, toText = clone as TextBlock;
				if (fromText != null && toText != null) toText.Text = fromText.Text;
				PopupButton fromPopup = source as PopupButton, toPopup = clone as PopupButton;
				if (fromPopup != null && toPopup != null) toPopup.PopupContent = fromPopup.PopupContent is UIElement ? CreateClone(fromPopup.PopupContent) : fromPopup.PopupContent;
				Panel fromPanel = source as Panel, toPanel = clone as Panel;
				if (fromPanel != null && toPanel != null)
				{
					if (toPanel is StackPanel) ((StackPanel)toPanel).Orientation = ((StackPanel)fromPanel).Orientation;
					if (toPanel is Grid) foreach (ColumnDefinition column in ((Grid)fromPanel).ColumnDefinitions) ((Grid)toPanel).ColumnDefinitions.Add(new ColumnDefinition { Width = column.Width });
					foreach (UIElement child in fromPanel.Children) toPanel.Children.Add((UIElement)CreateClone(child));
				}
			}
			UIElement element = source as UIElement;
			DependencyObject cloneObject = clone as DependencyObject;
			if (element != null && cloneObject != null)
			{
				cloneObject.SetValue(CloneSourceProperty, element);
				element.RaiseEvent(new DependencyObjectItemRoutedEventArgs(CloneCreatedEvent, cloneObject));
			}
			return clone;
		}

		/// <summary>Whether <paramref name="obj"/> was made by <see cref="CreateClone"/>.</summary>
		public static bool IsAClone(DependencyObject obj)
		{
			return obj != null && obj.GetValue(CloneSourceProperty) != null;
		}

		/// <summary>Raises <see cref="CloneDisposedEvent"/> on the original of <paramref name="clone"/> and of each child of a cloned panel.</summary>
		internal static void NotifyCloneDisposed(UIElement clone)
		{
			Panel panel = clone as Panel;
			if (panel != null) foreach (UIElement child in panel.Children) NotifyCloneDisposed(child);
			UIElement source = (UIElement)clone.GetValue(CloneSourceProperty);
			if (source != null) source.RaiseEvent(new DependencyObjectItemRoutedEventArgs(CloneDisposedEvent, clone));
		}
	}

	/// <summary>The command settings ribbon controls share.</summary>
	public static class RibbonControlService
	{
		/// <summary>The command a control executes.</summary>
		public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(RibbonControlService),
			new FrameworkPropertyMetadata(null));

		/// <summary>The parameter a control passes to its command.</summary>
		public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(RibbonControlService),
			new FrameworkPropertyMetadata(null));

		/// <summary>The command of <paramref name="obj"/>.</summary>
		public static ICommand GetCommand(DependencyObject obj)
		{
			return (ICommand)obj.GetValue(CommandProperty);
		}

		/// <summary>The command parameter of <paramref name="obj"/>.</summary>
		public static object GetCommandParameter(DependencyObject obj)
		{
			return obj.GetValue(CommandParameterProperty);
		}
	}
}
