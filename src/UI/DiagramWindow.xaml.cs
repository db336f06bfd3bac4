/*
 * Runs the editor's main window. It owns the ApplicationContext and the DiagramUI view model, and
 * it listens to context events so that opening, closing and switching pages update the page list,
 * the diagram control and the window title. Standard application commands, key nudges and undo or
 * redo picks all pass through a CommandTunneler. A searchable palette of prototype items shares
 * one hidden DiagramInfo; clicking an entry, pressing Enter or dragging copies a prototype into
 * the active page. OnContentRendered decides what to open at startup, and OnClosing and
 * OnSourceInitialized save and restore ribbon, recent-document and window-placement settings.
 * Ribbon controls cloned onto the quick access toolbar get their handlers through CloneService
 * events, and contextual ribbon tabs are remembered and brought back as the special context of the
 * selection changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Ralbevio.LannoRex.Sketch.ObjectModel;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;
using ActiproSoftware.Windows;
using ActiproSoftware.Windows.DocumentManagement;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.UI;
using Northwoods.GoXam.Model;
using FontStyles = Ralbevio.LannoRex.Sketch.ObjectModel.FontStyles;

namespace Ralbevio.LannoRex.Sketch.UI
{
    partial class DiagramWindow : RibbonWindow, IInterfaceScope, IDisposable
    {
        #region Constants
        /// <summary>
        /// Edge length, in device-independent units, for small preview images.
        /// </summary>
        public static readonly double PreviewImageSize = 16;
        /// <summary>
        /// Base width for palette prototypes. getPaletteItems sizes most items as multiples of it,
        /// so the Window prototype is 4 × 100 = 400 wide and the Connector shape, with multiplier
        /// 0.6, is 60 wide.
        /// </summary>
        public static double PaletteItemWidth { get { return 100; } }
        /// <summary>
        /// Base height that goes with PaletteItemWidth. A Rectangle entry with HeightMultiplier 0.5
        /// becomes 100 × 50, both in the model and in the palette preview.
        /// </summary>
        public static double PaletteItemHeight { get { return 100; } }
        #endregion

        #region Fields
        /// <summary>
        /// Holds a copy of DiagramUI.SpecialContexts through a binding set in the constructor.
        /// Updates to this property raise TargetUpdated, which is how this_TargetUpdated learns
        /// that the context changed and can bring back a remembered contextual tab.
        /// </summary>
        public static readonly DependencyProperty SpecialContextsProperty = DependencyProperty.Register("SpecialContexts", typeof(DiagramSpecialContexts), typeof(DiagramWindow), new FrameworkPropertyMetadata(DiagramSpecialContexts.None));
        /// <summary>
        /// Registered as an inheriting attached property and set on the window. Any element in the
        /// window's tree can therefore read the same ApplicationContext through GetContext without
        /// holding a direct reference.
        /// </summary>
        public static readonly DependencyProperty ContextProperty = DependencyProperty.RegisterAttached("Context", typeof(ApplicationContext), typeof(DiagramWindow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Owns the open mockup set, the active page, message boxes and auto-save. It is created
        /// first in the constructor because most later steps subscribe to it or pass it on.
        /// </summary>
        private ApplicationContext mContext;
        /// <summary>
        /// View model for the diagram. The format painter cursor and SpecialContexts bind to it,
        /// the numeric edit boxes are registered with it, and its events clear or refresh the
        /// remembered contextual tab.
        /// </summary>
        private DiagramUI mUI;

        /// <summary>
        /// Contextual tab the user was on when its group became inactive and the selection moved to
        /// an ordinary tab. this_TargetUpdated selects it again if the same object comes back into
        /// context. It is cleared when any command runs, when the diagram state changes and after a
        /// save.
        /// </summary>
        private Tab mSavedContextualTab;
        /// <summary>
        /// Id returned by DiagramUI.GetSpecialContextId for the contextual tab selected most
        /// recently. It is compared with the id of a new context to decide whether
        /// mSavedContextualTab should be selected again.
        /// </summary>
        private object mSavedContextualTabObjectId;

        /// <summary>
        /// Sends CanExecute and Execute for the window's command bindings, arrow-key nudges and
        /// undo/redo list picks down the interface scope chain that the constructor builds from
        /// this window and mUI.
        /// </summary>
        private CommandTunneler mCommandTunneler;
        /// <summary>
        /// Diagram panel whose ScaleChanged event is hooked. It is kept so the handler can be
        /// removed before a panel is hooked again on a later Loaded event.
        /// </summary>
        private CustomPanel mHookedPanel;
        /// <summary>
        /// Re-entrancy flag for mHookedPanel_ScaleChanged. Writing the slider value or the panel
        /// scale raises the other's change event, and this flag breaks that loop.
        /// </summary>
        bool mIsScaling;
        #endregion

        #region Object Model
        /// <summary>
        /// Background update checker. initializeUpdater starts it before the window's XAML is
        /// loaded, and it is disposed when the window closes.
        /// </summary>
        private Updater mUpdater;
        /// <summary>
        /// Turns a mouse drag on a palette entry into a drag-and-drop operation.
        /// mDragController_QueryBeginDrag provides the data that is dragged.
        /// </summary>
        private ListDragController mDragController;

        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        public static ApplicationContext GetContext(DependencyObject control)
        {
            // Rejects a null element before reading the property.
            if (control == null) { throw new ArgumentNullException("control"); }
            // Because the property inherits, this returns the value set on the nearest ancestor,
            // or null when no ancestor has one.
            return (ApplicationContext)control.GetValue(ContextProperty);
        }

        public static void SetContext(DependencyObject control, ApplicationContext value)
        {
            // Rejects a null element before writing. A value set here is inherited by every
            // element below it.
            if (control == null) { throw new ArgumentNullException("control"); }
            control.SetValue(ContextProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagramWindow"/> class.
        /// </summary>
        public DiagramWindow()
        {
            // The context gets the window so it can own the dialogs and message boxes it shows.
            mContext = new ApplicationContext(this);
            // These handlers keep the page list, title, save prompt and contextual-tab state in
            // step with the context. They are attached before anything can open a mockup set, so
            // no open, close or save event is missed.
            mContext.MockupSetOpened += new EventHandler(mContext_MockupSetOpened);            
            mContext.MockupSetClosing += new System.ComponentModel.CancelEventHandler(mContext_MockupSetClosing);
            mContext.MockupSetClosed += new EventHandler(mContext_MockupSetClosed);
            mContext.MockupSetSaving += new EventHandler(mContext_MockupSetSaving);
            mContext.MockupSetSaved += new EventHandler(mContext_MockupSetSaved);
            mContext.DiagramUpdateRequested += new EventHandler(mContext_DiagramUpdateRequested);
            mContext.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(mContext_PropertyChanged);
            // Set on the window itself, so every descendant inherits this context.
            SetContext(this, mContext);
            Northwoods.GoXam.Diagram.LicenseKey = "YOUR_GOXAM_LICENSE_KEY";
            mCommandTunneler = new CommandTunneler(null, this);

            // The image library collection feeds every image gallery, including galleries on
            // toolbar clones. It is filled before InitializeComponent, so it is complete when
            // galleries attach to it.
            mLibaryImageCollection = new LIbraryImageCollection();
            mLibaryImageCollection.SetContents(ImageLibrary.Images);

            // initialize/style diagram

            mUI = new DiagramUI(mContext, this);
            // The update check starts before the XAML loads and runs in the background while the
            // rest of the window is built.
            initializeUpdater();
            // Creates the named controls. Nothing that touches diagram, palette, ribbon or the
            // edit boxes may run before this line.
            InitializeComponent();

            // make sure not to allow this

            for (int i = diagram.CommandBindings.Count - 1; i >= 0; i--)
            {
                // The loop runs backwards so that removing a binding does not shift the index of
                // bindings still to be checked. Any binding whose routed command is named Group or
                // Ungroup is removed, so the diagram no longer handles those two commands itself.
                RoutedCommand command = diagram.CommandBindings[i].Command as RoutedCommand;
                if (command != null)
                {
                    if (command.Name == "Group" || command.Name == "Ungroup")
                    {
                        diagram.CommandBindings.Remove(diagram.CommandBindings[i]);
                    }
                }
            }

            // DiagramUI needs the diagram control, which exists only after InitializeComponent.
            mUI.SetDiagram(diagram);
            // Any change in diagram state drops the remembered contextual tab; see
            // mUI_DiagramStateChanged.
            mUI.DiagramStateChanged += new EventHandler(mUI_DiagramStateChanged);

            // Restores the quick access toolbar from settings, or adds the default Save, Undo and
            // Redo buttons.
            loadQat();

            // Registers each numeric edit box with DiagramUI so the boxes can drive its commands.
            // Toolbar clones of these boxes are registered separately by editBox_CloneCreated.
            mUI.AddCustomCommandControl(udOpacity);
            mUI.AddCustomCommandControl(udValue);
            mUI.AddCustomCommandControl(udImageWidth);
            mUI.AddCustomCommandControl(udImageHeight);
            mUI.AddCustomCommandControl(udImagePercentSize);
            mUI.AddCustomCommandControl(udImageWidthTwips);
            mUI.AddCustomCommandControl(udImageHeightTwips);
            mUI.AddCustomCommandControl(udPageMarginLeft);
            mUI.AddCustomCommandControl(udPageMarginRight);
            mUI.AddCustomCommandControl(udPageMarginTop);
            mUI.AddCustomCommandControl(udPageMarginBottom);
            
            // The palette expander state is read from settings here and written back in OnClosing.
            paletteExpander.IsExpanded = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_ShowPalette;
            Loaded += new RoutedEventHandler(this_Loaded);
            // The context menu is looked up by key in the window's resources. FindResource throws
            // if the key is missing, so that resource must exist.
            diagram.ContextMenu = (System.Windows.Controls.ContextMenu)FindResource("MockupContextMenu");
            palette.Background = (Brush)FindResource("MockupPaletteBackground");

          
            // The mockup image and options groups are declared collapsed in XAML and shown here.
            // The flowchart image group stays collapsed.
            grpMockupImage.Visibility = Visibility.Visible;
            grpMockupVisualOptions.Visibility = Visibility.Visible;

            // Links the second image popup's parts through Tag: the button points to its search
            // box and the search box points to its gallery. imageSearchBox_TextChanged and
            // btnImages_PopupClosed follow these links.
            imageGallery2.CategorizedItemsSource = mLibaryImageCollection;
            btnImages2.Tag = imageSearchBox2;
            imageSearchBox2.Tag = imageGallery2;

            // Copies the mockup versions of the glow and palette resources into the generic keys
            // in the window's dictionary, so lookups of the generic keys find the mockup look.
            Resources["GlowColor1"] = Resources["MockupGlowColor1"];
            Resources["GlowColor2"] = Resources["MockupGlowColor2"];
            Resources["PaletteTextBrush"] = Resources["MockupPaletteTextBrush"];
            palette.Background = (Brush)Resources["MockupPaletteBackground"];
            Resources["PaletteCategoryHighlightBrush"] = Resources["MockupPaletteCategoryHighlightBrush"];
            Resources["PaletteCategoryCheckedBrush"] = Resources["MockupPaletteCategoryCheckedBrush"];
            Resources["PaletteCategoryUncheckedBrush"] = Resources["MockupPaletteCategoryUncheckedBrush"];
            Resources["PaletteCategoryTextBrush"] = Resources["MockupPaletteCategoryTextBrush"];
            

            // format painter cursor
            Binding cursorBinding = new Binding("IsFormatPainting");
            // The binding turns DiagramUI.IsFormatPainting into a cursor override on the diagram.
            // It is one-way because CursorConverter cannot convert back.
            cursorBinding.Source = mUI;
            cursorBinding.Mode = BindingMode.OneWay;
            cursorBinding.Converter = new CursorConverter();
            diagram.SetBinding(DiagramControl.OverrideCursorProperty, cursorBinding);

            // command tunneling
            mCommandTunneler = new CommandTunneler(this, mUI);

            // special context binding

            Binding activeTabsBinding = new Binding();
            // Binds SpecialContexts to mUI and turns on NotifyOnTargetUpdated. Without that flag
            // the TargetUpdated handler that restores contextual tabs would never run.
            activeTabsBinding.Path = new PropertyPath("SpecialContexts");
            activeTabsBinding.Source = mUI;
            activeTabsBinding.NotifyOnTargetUpdated = true;

            SetBinding(DiagramWindow.SpecialContextsProperty, activeTabsBinding); //UI is the view model

            // Keeps the remembered contextual-tab id current when the object behind the selected
            // contextual tab changes.
            mUI.SpecialContextIdChanged += new EventHandler(mUI_SpecialContextIdChanged);

            // ActivateSpecialContext is handled on the window by
            // uiCommands_ActivateSpecialContext_Executed. It is added before the copy loop below,
            // so the ribbon receives this binding too.
            CommandBindings.Add(new CommandBinding(DiagramCommands.ActivateSpecialContext, uiCommands_ActivateSpecialContext_Executed));
            TargetUpdated += new EventHandler<DataTransferEventArgs>(this_TargetUpdated);
            // Every routed command executed anywhere in the window is reported to CommandUtility.
            // That utility's CommandExecuted event then clears the remembered contextual tab.
            AddHandler(CommandManager.ExecutedEvent, new ExecutedRoutedEventHandler(this_CommandExecuted));
            CommandUtility.CommandExecuted += new EventHandler<CommandEventArgs>(CommandUtility_CommandExecuted);

            // style scrollbars
            Resources.Add(typeof(System.Windows.Controls.Primitives.ScrollBar), new Style(typeof(System.Windows.Controls.Primitives.ScrollBar), (Style)FindResource(RibbonStyles.ScrollBarKey)));

            // route keyboard to the ribbon as well
            ribbon.TargetContentContainer = diagram; //UI for things like view toggles
            // Copies the window's bindings to the ribbon as they stand at this point, so commands
            // raised from ribbon controls find a handler there as well. Bindings added to the
            // window later are not copied.
            foreach (CommandBinding binding in this.CommandBindings)
            {
                ribbon.CommandBindings.Add(binding); //other things
            }

            // The palette's items must exist before the drag controller is attached to the
            // palette.
            initializePalette();
            // Attaches the drag controller to the palette; QueryBeginDrag supplies the data for
            // each drag.
            mDragController = new ListDragController(palette, true, false);
            mDragController.QueryBeginDrag += new EventHandler<BeginDragEventArgs>(mDragController_QueryBeginDrag);
            // Restores whether the page list expander is open; OnClosing saves it.
            expMockupList.IsExpanded = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_ShowMockupList;

            //Initialize paper size
            try
            {
                // Reads the media sizes of the default print queue. If the print system is
                // unavailable, one of the three caught exceptions ends the loop quietly and
                // KnownPaperSizes keeps whatever it already held.
                foreach (System.Printing.PageMediaSize size in System.Printing.LocalPrintServer.GetDefaultPrintQueue().GetPrintCapabilities().PageMediaSizeCapability)
                {
                    // Converts each size from 1/96-inch units to twips: divide by 96 and multiply
                    // by 100 to get hundredths of an inch, round, then multiply by 14.4, since one
                    // inch is 1440 twips. A width of 816 gives 850 hundredths and 12240 twips. A
                    // missing dimension becomes 0.
                    PaperSizeItem newItem = new PaperSizeItem(PrintingHelper.GetPageMediaSizeDisplayName(size.PageMediaSizeName), size.Width != null ? (int)(Math.Round((double)size.Width / 96 * 100) * 14.4) : 0, size.Height != null ? (int)(Math.Round((double)size.Height / 96 * 100) * 14.4) : 0);
                    mUI.KnownPaperSizes.Add(newItem);
                    paperSizeGallery.ItemsSource = mUI.KnownPaperSizes;
                }
            }
            catch (System.Printing.PrintQueueException)
            {
            }
            catch (System.Printing.PrintServerException)
            {
            }
            catch (System.Printing.PrintSystemException)
            {
            }
        }

        /// <summary>
        /// Exposes the view model to other UI code in the assembly.
        /// </summary>
        internal DiagramUI UI { get { return mUI; } }

        public ApplicationContext Context
        {
            get { return mContext; }
        }

        /// <summary>
        /// CLR wrapper for SpecialContextsProperty. The constructor binds the property to mUI, so a
        /// value set here is replaced on the next update from mUI.
        /// </summary>
        public DiagramSpecialContexts SpecialContexts
        {
            get { return (DiagramSpecialContexts)GetValue(SpecialContextsProperty); }
            set { SetValue(SpecialContextsProperty, value); }
        }

        /// <summary>
        /// True while the page-switch animation runs.
        /// </summary>
        internal bool IsTransitioning
        {
            get { return transitioner.IsTransitioning; }
        }

        private void lstMockups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is not a DiagramInfo, including no selection, passes null to
            // SetActiveDiagram.
            DiagramInfo dInfo = lstMockups.SelectedItem as DiagramInfo;
            mContext.SetActiveDiagram(dInfo);
        }

        private void btnMoveMockupDown_Click(object sender, RoutedEventArgs e)
        {
            // Reordering needs an open mockup set.
            if (mContext.MockupSet == null) { return; }

            // Moves the selected page down one place unless it is already last. The list is bound
            // to the same collection, so it shows the new order.
            if (lstMockups.SelectedIndex >= 0 && lstMockups.SelectedIndex < lstMockups.Items.Count - 1)
            {
                mContext.MockupSet.Diagrams.Move(lstMockups.SelectedIndex, lstMockups.SelectedIndex + 1);
            }
        }

        private void btnMoveMockupUp_Click(object sender, RoutedEventArgs e)
        {
            if (mContext.MockupSet == null) { return; }

            // The check for an index above 0 excludes both the top page and no selection (-1).
            if (lstMockups.SelectedIndex > 0)
            {
                mContext.MockupSet.Diagrams.Move(lstMockups.SelectedIndex, lstMockups.SelectedIndex - 1);
            }
        }

        private void btnAddMockup_Click(object sender, RoutedEventArgs e)
        {
            if (mContext.MockupSet == null) { return; }

            // Starts from the base resource name. While any page already has the name (ignoring
            // case, in the current culture), the loop tries the numbered format with 2, then 3,
            // and so on. If the base name and the form with 2 are both taken, the new page gets
            // the form with 3.
            string name = Ralbevio.LannoRex.Sketch.Properties.Resources.NewMockup_Name;
            int num = 1;

            while (nameIsInUse(name))
            {
                ++num;
                name = string.Format(CultureInfo.CurrentCulture, Ralbevio.LannoRex.Sketch.Properties.Resources.NewMockup_NameFormat, num);
            }

            // The new page goes to the top of the list and becomes active, which raises the
            // ActiveDiagram change that switches the diagram to it.
            mContext.MockupSet.Diagrams.Insert(0, new DiagramInfo() { Name = name });
            mContext.SetActiveDiagram(mContext.MockupSet.Diagrams[0]);
        }

        /// <summary>
        /// Linear scan that ignores case in the current culture. MockupSet must not be null;
        /// btnAddMockup_Click checks this before calling.
        /// </summary>
        private bool nameIsInUse(string name)
        {
            foreach (DiagramInfo item in mContext.MockupSet.Diagrams)
            {
                if (string.Compare(item.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0) { return true; }
            }
            return false;
        }

        private void btnDeleteMockup_Click(object sender, RoutedEventArgs e)
        {
            // Deletion acts on the active page, not on the list selection, and only after the user
            // answers Yes.
            if (mContext.ActiveDiagram != null)
            {
                int index = mContext.MockupSet.Diagrams.IndexOf(mContext.ActiveDiagram);
                if (index >= 0)
                {
                    if (mContext.MessageBox(Ralbevio.LannoRex.Sketch.Properties.Resources.DeleteMockup_Prompt, Ralbevio.LannoRex.Sketch.Properties.Resources.DialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        mContext.MockupSet.Diagrams.RemoveAt(index);
                        // After removal, the page that moved into the removed slot becomes active,
                        // or the previous page if the removed one was last. With three pages and
                        // index 2 deleted, 2 is not below the new count of 2, so index 1 becomes
                        // active. Deleting the only page leaves nothing active.
                        if (index < mContext.MockupSet.Diagrams.Count)
                        {
                            mContext.SetActiveDiagram(mContext.MockupSet.Diagrams[index]);
                        }
                        else if (mContext.MockupSet.Diagrams.Count > 0)
                        {
                            mContext.SetActiveDiagram(mContext.MockupSet.Diagrams[index - 1]);
                        }
                    }
                }
            }
        }

        private void lstMockups_BeforeEdit(object sender, ListBoxApplyEditEventArgs e)
        {
            // Puts the current name into the editor. Entries that are not DiagramInfo cannot be
            // renamed.
            DiagramInfo dInfo = e.Item as DiagramInfo;
            if (dInfo != null)
            {
                e.Text = dInfo.Name;
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void lstMockups_AfterEdit(object sender, ListBoxApplyEditEventArgs e)
        {
            // A cancel from an earlier handler stands.
            if (e.Cancel) { return; }

            DiagramInfo dInfo = e.Item as DiagramInfo;

            // Rejects the edit when no set is open, when the page was removed from the set while
            // the editor was open, or when the new text is empty or only whitespace. A name of
            // three spaces is therefore refused.
            e.Cancel = dInfo == null || this.Context == null || this.Context.MockupSet == null || !this.Context.MockupSet.Diagrams.Contains(dInfo) || string.IsNullOrEmpty(e.Text) || e.Text.Trim().Length == 0;
        }

        private void lstMockups_EditStarted(object sender, ListBoxEditStartedEventArgs e)
        {
            // Selects the whole name so typing replaces it.
            System.Windows.Controls.TextBox singleLineTextBox = e.EditControl as System.Windows.Controls.TextBox;
            if (singleLineTextBox != null)
            {
                singleLineTextBox.SelectAll();
            }
        }

        private void lstMockups_ApplyEdit(object sender, ApplyListBoxEditEventArgs e)
        {
            // ApplyEdit checks again because the set or its pages may have changed since
            // AfterEdit. The text is stored as typed, without trimming.
            if (this.Context == null || this.Context.MockupSet == null) { return; }

            DiagramInfo dInfo = e.Item as DiagramInfo;
            if (dInfo == null || !this.Context.MockupSet.Diagrams.Contains(dInfo)) { return; }

            dInfo.Name = e.Text;
        }

        private void mContext_DiagramUpdateRequested(object sender, EventArgs e)
        {
            // Switches the diagram back to its default tool, ending whatever tool was active,
            // whenever the context asks for a diagram update.
            diagram.CurrentTool = diagram.DefaultTool;
        }

        private void mContext_MockupSetOpened(object sender, EventArgs e)
        {
            // The page list binds directly to the open set's diagram collection, so inserts, moves
            // and removals appear without more code.
            lstMockups.ItemsSource = mContext.MockupSet.Diagrams;
            // The selection set on the ActiveDiagram change came before the list had its items.
            lstMockups.SelectedItem = mContext.ActiveDiagram;
        }

        private void mContext_MockupSetClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Prompts only when there are unsaved changes. Yes runs Save through the tunneler and
            // keeps the set open when Save reports that it did not run. No closes without saving.
            // Cancel keeps the set open. Yes is the default button.
            if (mContext.IsMockupSetChanged)
            {
                switch (mContext.MessageBox(Ralbevio.LannoRex.Sketch.Properties.Resources.Message_SavePrompt, Ralbevio.LannoRex.Sketch.Properties.Resources.DialogTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        e.Cancel = !mCommandTunneler.ExecuteCommand(ApplicationCommands.Save, null);
                        break;
                    case MessageBoxResult.Cancel:
                        e.Cancel = true;
                        break;
                }
            }
        }

        private void mContext_MockupSetClosed(object sender, EventArgs e)
        {
            Window window;
            // The predicate accepts every window, so each pass closes one window the context
            // reports as open. The loop ends only when none are left.
            while ((window = mContext.FindOpenWindow(delegate(Window test) { return true; })) != null)
            {
                window.Close();
            }

            // Detaches the page list from the closed set's collection.
            lstMockups.ItemsSource = null;
        }

        private void mContext_MockupSetSaving(object sender, EventArgs e)
        {
        }

        private void mContext_MockupSetSaved(object sender, EventArgs e)
        {
            // After a save, the remembered contextual tab is forgotten.
            mSavedContextualTab = null;
        }

        private void mContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed, so both branches also
            // run for it.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "MockupSetFileName")
            {
                handleProjectFileNameChanged();
            }

            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "ActiveDiagram")
            {
                // Acts only when the context's active page differs from the one the diagram shows.
                // Redundant notifications, including the one caused when setting the list
                // selection calls SetActiveDiagram again, find the two equal and do nothing.
                if (mContext.ActiveDiagram != this.diagram.DiagramInfo)
                {
                    // Order matters: the transitioner is prepared before anything changes, then
                    // the list selection, the diagram content and the new page's undo history are
                    // updated. The animation start is queued on the dispatcher so it runs after
                    // this handler returns and pending work is done.
                    transitioner.Prepare();
                    lstMockups.SelectedItem = mContext.ActiveDiagram;
                    diagram.DiagramInfo = mContext.ActiveDiagram;
                    mContext.RestoreUndoHistory();
                    Dispatcher.BeginInvoke(new Action(this.startTransition));
                }
            }
        }

        private void startTransition()
        {
            FrameworkElement fromContainer;
            if (diagram.DiagramInfo != null)
            {
                // The animation starts from the page list entry for the active page. When the
                // diagram shows no page, or the list has no generated container for the entry, the
                // transition is stopped instead.
                fromContainer = lstMockups.ItemContainerGenerator.ContainerFromItem(mContext.ActiveDiagram) as FrameworkElement;
            }
            else
            {
                fromContainer = null;
            }
            if (fromContainer != null)
            {
                transitioner.ShowTransition(fromContainer);
            }
            else
            {
                transitioner.Stop();
            }
        }

        private void handleProjectFileNameChanged()
        {
            // The title shows only the file name; a path ending in Plan.sketch gives Plan.sketch.
            if (!string.IsNullOrEmpty(mContext.MockupSetFileName))
            {
                DocumentName = Path.GetFileName(mContext.MockupSetFileName);

                Uri uri;
                // Only paths that parse as absolute URIs are added to the recent documents.
                if (Uri.TryCreate(mContext.MockupSetFileName, UriKind.Absolute, out uri))
                {
                    // The recent-document cap is raised by one around NotifyDocumentOpened and
                    // lowered again in finally, even if the call throws. If the list then holds
                    // exactly the raised cap, an entry whose LastOpenedDateTime is the earliest
                    // possible value is appended, so it is the oldest entry when the cap drops
                    // back.
                    recentDocuments.Manager.MaxDocumentCount++;
                    try
                    {
                        recentDocuments.Manager.NotifyDocumentOpened(uri);
                        if (recentDocuments.Manager.Documents.Count == recentDocuments.Manager.MaxDocumentCount)
                        {
                            recentDocuments.Manager.Documents.Add(new DocumentReference() { LastOpenedDateTime = DateTime.MinValue });
                        }
                    }
                    finally
                    {
                        recentDocuments.Manager.MaxDocumentCount--;
                    }
                }
            }
            else
            {
                // Without a file name, an open but unsaved set gets the new-document title, and no
                // open set gives an empty title.
                if (mContext.MockupSet != null)
                {
                    DocumentName = Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_NewDiagramDocumentName;
                }
                else
                {
                    DocumentName = string.Empty;
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The splash window is closed here as well, for the case where the window closes
            // before its content renders.
            App app = (App)Application.Current;
            app.CloseSplashWindow();
            // Detaches from the static CommandExecuted event. A static event keeps references to
            // its handlers, so leaving this one attached would keep the closed window reachable.
            CommandUtility.CommandExecuted -= new EventHandler<CommandEventArgs>(CommandUtility_CommandExecuted);
            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Settings_PropertyChanged);
            // Detaches the palette from its item collection before clearing that collection, then
            // releases the hidden palette diagram's content.
            PaletteItemCollection items = palette.ItemsSource as PaletteItemCollection;
            palette.ItemsSource = null;
            if (items != null) { items.ClearContents(); }
            paletteDiagram.DiagramInfo = null;
            base.OnClosed(e);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            App app = (App)Application.Current;
            // The splash window is dismissed once the window has drawn its content.
            app.CloseSplashWindow();

            // Startup order: the activation dialog for a full license that is not yet activated,
            // then, if the license allows use, the command-line file, then recovered auto-saves,
            // then the most recent document. Each later step runs only while no mockup set is
            // open.
            if (LicenseUtility.LicenseType == LicenseType.Full && !ProductActivator.IsActivated)
            {
                mContext.ShowDialog(new ProductActivationDialog());
            }

            if (!LicenseUtility.CanOperate)
            {
                mContext.MessageBox(Ralbevio.LannoRex.Sketch.Properties.Resources.License_TrialExpired);
            }
            else
            {
                if (mContext.MockupSet == null)
                {
                    // Element 0 of GetCommandLineArgs is the program itself, so element 1 is the
                    // first argument. It is used only when it names an existing file.
                    string[] commandLineArgs = System.Environment.GetCommandLineArgs();
                    if (commandLineArgs != null && commandLineArgs.Length > 1)
                    {
                        if (File.Exists(commandLineArgs[1]))
                        {
                            RoutedUICommand command = ApplicationCommands.Open;
                            if (command != null)
                            {
                                if (command.CanExecute(commandLineArgs[1], this))
                                {
                                    command.Execute(commandLineArgs[1], this);
                                }
                            }
                        }
                    }
                }

                if (mContext.MockupSet == null)
                {
                    string[] foundNewDiagramAutoSaves = ApplicationContext.CheckForNewProjectAutoSaves();
                    if (foundNewDiagramAutoSaves != null)
                    {
                        processFoundAutoSaves(foundNewDiagramAutoSaves);
                    }
                }
                if (mContext.MockupSet == null)
                {
                    if (Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Behavior_OpenLastMockupOnStartup)
                    {
                        // Opens the first recent-documents entry when the setting asks for it and
                        // Open accepts that entry as a parameter.
                        if (recentDocuments.Items.Count > 0)
                        {
                            if (ApplicationCommands.Open.CanExecute(recentDocuments.Items[0], this))
                            {
                                ApplicationCommands.Open.Execute(recentDocuments.Items[0], this);
                            }
                        }
                    }
                }
            }
            // Runs whether or not the license check passed: when nothing is open and New can
            // execute, an empty set is created.
            if (mContext.MockupSet == null)
            {
                if (ApplicationCommands.New.CanExecute(null, this))
                {
                    ApplicationCommands.New.Execute(null, this);
                }
            }
            base.OnContentRendered(e);
        }
        
        private void processFoundAutoSaves(string[] foundNewDiagramAutoSaves)
        {
            // An empty list needs no prompt.
            if (foundNewDiagramAutoSaves.Length == 0)
            {
                return;
            }

            // The loop keeps the index of the file with the latest write time in oldestIndex. The
            // first dated file is taken because comparing with a null value is false but the null
            // check is true; later files replace it only when strictly newer. Times 10:00,
            // unreadable and 11:00 give index 2. If no file has a readable time, the index stays 0
            // and oldestModified stays null.
            int oldestIndex = 0;
            DateTime? oldestModified = null;
            for (int i = 0; i < foundNewDiagramAutoSaves.Length; ++i)
            {
                DateTime? curModified = findLastModified(foundNewDiagramAutoSaves[i]);
                if (curModified != null)
                {
                    if (curModified.Value > oldestModified || oldestModified == null)
                    {
                        oldestIndex = i;
                        oldestModified = curModified.Value;
                    }
                }
            }
            // The chosen file is the one recovered if the user agrees.
            string path = foundNewDiagramAutoSaves[oldestIndex];

            // With a single auto-save, Yes recovers it by running New with the path as parameter.
            // No shows a message that names the file left behind.
            if (foundNewDiagramAutoSaves.Length == 1)
            {
                if (mContext.MessageBox(Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_NewAutoSavePrompt, Ralbevio.LannoRex.Sketch.Properties.Resources.DialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    if (ApplicationCommands.New.CanExecute(path, this))
                    {
                        ApplicationCommands.New.Execute(path, this);
                        if (mContext.MockupSet != null)
                        {
                            // Marks the recovered set as changed, so closing it prompts for a
                            // save.
                            mContext.ForceDirty();
                        }
                    }
                }
                else
                {
                    mContext.MessageBox(string.Format(CultureInfo.CurrentCulture, Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_IgnoreAutoSavePromptFormat, path), Ralbevio.LannoRex.Sketch.Properties.Resources.DialogTitle);
                }
            }
            else
            {
                string dateFileNameList;
                // The prompt includes the chosen file's write time in local time when one is
                // known, and uses a text without a date otherwise.
                if (oldestModified == null)
                {
                    dateFileNameList = Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_MultiNewAutoSavePromptNoDate;
                }
                else
                {
                    dateFileNameList = string.Format(CultureInfo.CurrentCulture, Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_MultiNewAutoSavePromptWithDateFormat, oldestModified.Value.ToLocalTime());                    
                }

                if (mContext.MessageBox(dateFileNameList, Ralbevio.LannoRex.Sketch.Properties.Resources.DialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    if (ApplicationCommands.New.CanExecute(path, this))
                    {
                        ApplicationCommands.New.Execute(path, this);
                        if (mContext.MockupSet != null)
                        {
                            mContext.ForceDirty();
                        }
                    }
                    // After a recovery, the other files are listed (the chosen index is left out)
                    // together with the auto-save folder.
                    mContext.MessageBox(string.Format(CultureInfo.CurrentCulture, Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_ExtraNewAutoSaveListFormat, makeAutoSaveFileNameList(foundNewDiagramAutoSaves, oldestIndex), ApplicationContext.AutoSaveFolder), Ralbevio.LannoRex.Sketch.Properties.Resources.DialogTitle);
                }
                else
                {
                    // When the user declines, every file is listed; -1 matches no index, so none
                    // is left out.
                    mContext.MessageBox(string.Format(CultureInfo.CurrentCulture, Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_IgnoredNewAutoSaveListFormat, makeAutoSaveFileNameList(foundNewDiagramAutoSaves, -1), ApplicationContext.AutoSaveFolder), Ralbevio.LannoRex.Sketch.Properties.Resources.DialogTitle);
                }
            }
        }

        private static string makeAutoSaveFileNameList(string[] fileNames, int excludedIndex)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Entries are joined by line breaks, with a break before every entry except the first.
            // Each entry shows the file name only, plus its local write time when it can be read.
            // Files a, b and c with index 1 left out give two lines, for a and c.
            for (int i = 0; i < fileNames.Length; ++i)
            {
                if (i != excludedIndex)
                {
                    if (stringBuilder.Length > 0) { stringBuilder.AppendLine(); }
                    DateTime? curModified = findLastModified(fileNames[i]);
                    if (curModified != null)
                    {
                        stringBuilder.AppendFormat(CultureInfo.CurrentCulture, Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_NewAutoSaveFileNameWithDateFormat, Path.GetFileName(fileNames[i]), curModified.Value.ToLocalTime());
                    }
                    else
                    {
                        stringBuilder.AppendFormat(CultureInfo.CurrentCulture, Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_NewAutoSaveFileNameNoDateFormat, Path.GetFileName(fileNames[i]));
                    }
                }
            }
            
            return stringBuilder.ToString();
        }

        private static DateTime? findLastModified(string path)
        {
            try
            {
                // Returns the write time in UTC. Any of the caught failures (invalid path, no
                // access, unsupported path form, I/O error) gives null instead of an exception.
                return File.GetLastWriteTimeUtc(path);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            catch (ArgumentException) { }
            catch (NotSupportedException) { }

            return null;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled when CloseMockupSet returns false, which includes the Cancel
            // answer or a failed save in mContext_MockupSetClosing.
            if (e == null) { throw new ArgumentNullException("e"); }
            e.Cancel = !mContext.CloseMockupSet();

            // Saves the toolbar contents and position, the minimized state of the ribbon, and the
            // recent-document list.
            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_QatItems = ribbon.SerializeQuickAccessToolBarItems();
            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_IsQatBelowRibbon = ribbon.QuickAccessToolBarLocation == ActiproSoftware.Windows.Controls.Ribbon.QuickAccessToolBarLocation.BelowRibbon;
            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_IsRibbonMinimized = ribbon.IsMinimized;
            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_RecentDocuments = recentDocuments.Manager.Serialize();

            // GetWindowPlacement records the show state together with the window's restored
            // bounds, so a maximized window also remembers where it sits when restored.
            NativeMethods.WINDOWPLACEMENT windowPlacement = new NativeMethods.WINDOWPLACEMENT();

            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            IntPtr handle = helper.Handle;

            // Gets the current window placement
            NativeMethods.GetWindowPlacement(new HandleRef(this, handle), out windowPlacement);

            // Stored as Base64 text of the structure's raw bytes; see serializeWindowPlacement.
            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_Placement = serializeWindowPlacement(windowPlacement);

            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_ShowPalette = paletteExpander.IsExpanded;
            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_ShowMockupList = expMockupList.IsExpanded;

            // A failed settings save is ignored so that it cannot block closing.
            try
            {
                Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Save();
            }
            catch (Exception) { }
            

            if (mUpdater != null && !e.Cancel)
            {
                mUpdater.Dispose();
            }
            base.OnClosing(e);
        }

        private static string serializeWindowPlacement(NativeMethods.WINDOWPLACEMENT placement)
        {
            // Copies the structure into unmanaged memory and from there into a byte array, because
            // the raw structure bytes are what gets Base64-encoded. The buffer is freed in finally
            // even if a step throws.
            int size = Marshal.SizeOf(typeof(NativeMethods.WINDOWPLACEMENT));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(placement, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return Convert.ToBase64String(bytes);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static NativeMethods.WINDOWPLACEMENT? deserializeWindowPlacement(string placement)
        {
            byte[] bytes;
            try
            {
                // Text that is not valid Base64 gives null.
                bytes = Convert.FromBase64String(placement);
            }
            catch (FormatException)
            {
                return null;
            }

            int size = Marshal.SizeOf(typeof(NativeMethods.WINDOWPLACEMENT));
            // A byte count that differs from the structure size, such as a shortened value, gives
            // null. The caller treats null as no usable placement.
            if (bytes.Length != size) { return null; }

            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                // Rebuilds the structure from the copied bytes; the buffer is freed in finally.
                return (NativeMethods.WINDOWPLACEMENT)Marshal.PtrToStructure(buffer, typeof(NativeMethods.WINDOWPLACEMENT));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // OnInitialized runs once the XAML has been loaded, so recentDocuments and ribbon
            // already exist here.
            loadRecentDocuments();
            // Reloads the recent list whenever that setting changes elsewhere or all settings
            // reload.
            Ralbevio.LannoRex.Sketch.Properties.Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Settings_PropertyChanged);

            if (Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_IsQatBelowRibbon)
            {
                ribbon.QuickAccessToolBarLocation = ActiproSoftware.Windows.Controls.Ribbon.QuickAccessToolBarLocation.BelowRibbon;
            }

            ribbon.IsMinimized = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_IsRibbonMinimized;

            base.OnInitialized(e);
        }

        private void loadQat()
        {
            // The saved toolbar is used only when the setting is not empty and deserializing it
            // does not throw either caught exception. Otherwise the defaults Save, Undo and Redo
            // are added.
            bool loadedSettings = false;
            if (!string.IsNullOrEmpty(Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_QatItems))
            {
                try
                {
                    ribbon.DeserializeQuickAccessToolBarItems(Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_QatItems);
                    loadedSettings = true;
                }
                catch (System.Windows.Markup.XamlParseException) { }
                catch (FileNotFoundException) { }
            }

            if (!loadedSettings)
            {
                addQatCommonItem("Save");
                addQatCommonItem("Undo");
                addQatCommonItem("Redo");
            }
        }

        private void Settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null or empty name means all settings changed, so the list is reloaded then too.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Window_RecentDocuments")
            {
                loadRecentDocuments();
            }
        }

        private void loadRecentDocuments()
        {
            // An empty setting clears the list instead of leaving earlier entries.
            if (!string.IsNullOrEmpty(Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_RecentDocuments))
            {
                recentDocuments.Manager.Deserialize(Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_RecentDocuments);
            }
            else
            {
                recentDocuments.Manager.Documents.Clear();
            }
        }

        private void addQatCommonItem(string id)
        {
            // Clones every common item whose Id matches onto the toolbar. No match adds nothing,
            // and several matches add all of them.
            foreach (UIElement item in ribbon.QuickAccessToolBarCommonItems)
            {
                ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.ControlBase itemControl = item as ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.ControlBase;
                if (itemControl != null)
                {
                    if (itemControl.Id == id)
                    {
                        ribbon.QuickAccessToolBarItems.Add((UIElement)CloneService.CreateClone(item));
                    }
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call comes first so the window handle exists when it is read below.
            base.OnSourceInitialized(e);

            // Without a stored placement, the window keeps its default position and state.
            string placement = Ralbevio.LannoRex.Sketch.Properties.Settings.Default.Window_Placement;
            if (!string.IsNullOrEmpty(placement))
            {
                NativeMethods.WINDOWPLACEMENT? nwp = deserializeWindowPlacement(placement);
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
                IntPtr handle = helper.Handle;
                NativeMethods.WINDOWPLACEMENT wp;

                // When the stored placement cannot be read, the current placement is read back and
                // set to maximized.
                if (nwp != null)
                {
                    wp = nwp.Value;
                }
                else
                {
                    wp = new NativeMethods.WINDOWPLACEMENT();
                    NativeMethods.GetWindowPlacement(new HandleRef(this, handle), out wp);

                    wp.showCmd = NativeMethods.ShowWindowCommand.SW_SHOWMAXIMIZED;
                }

                // length is set to the structure size, which SetWindowPlacement requires, and
                // flags are cleared.
                wp.length = Marshal.SizeOf(typeof(NativeMethods.WINDOWPLACEMENT));
                wp.flags = 0;

                // Only the normal and maximized states are restored. A saved minimized or other
                // state becomes normal, so the window does not start minimized from this path.
                if (wp.showCmd != NativeMethods.ShowWindowCommand.SW_SHOWNORMAL && wp.showCmd != NativeMethods.ShowWindowCommand.SW_SHOWMAXIMIZED)
                {
                    wp.showCmd = NativeMethods.ShowWindowCommand.SW_SHOWNORMAL;
                }

                NativeMethods.SetWindowPlacement(new HandleRef(this, handle), ref wp);
            }
        }

        private void imageSearchBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The sender's Tag holds the gallery it filters; see the Tag links set in the
            // constructor and in btnImages_CloneCreated.
            ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox box = (ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox)sender;
            updateImageGalleryFilter(box.Text, (PopupGallery)box.Tag);
        }

        private void updateImageGalleryFilter(string filter, PopupGallery gallery)
        {
            // Filtering applies only when the gallery's source is an image library collection; any
            // other source is left alone.
            LIbraryImageCollection collection = gallery.CategorizedItemsSource as LIbraryImageCollection;
            if (collection != null)
            {
                collection.SetFilter(filter);
            }
        }
        

        private void btnImages_Initialized(object sender, EventArgs e)
        {
            // When the ribbon clones this button, for example onto the quick access toolbar, these
            // two routed events let the clone be wired up and later released.
            PopupButton button = (PopupButton)sender;
            button.AddHandler(CloneService.CloneCreatedEvent, new EventHandler<DependencyObjectItemRoutedEventArgs>(btnImages_CloneCreated));
            button.AddHandler(CloneService.CloneDisposedEvent, new EventHandler<DependencyObjectItemRoutedEventArgs>(btnImages_CloneDisposed));
        }

        /// <summary>
        /// A clone lacks the Tag links set in the constructor, so this rebuilds them by position.
        /// The popup's first child is a grid whose second child is the search box, and its second
        /// child is the gallery. If the layout differs, the clone is left without a gallery source
        /// or filter.
        /// </summary>
        void btnImages_CloneCreated(object sender, ItemRoutedEventArgs<DependencyObject> e)
        {
            PopupButton button = e.Item as PopupButton;
            if (button != null)
            {
                button.PopupClosed += new RoutedEventHandler(btnImages_PopupClosed);
                System.Windows.Controls.StackPanel content = button.PopupContent as System.Windows.Controls.StackPanel;
                if (content != null)
                {
                    if (content.Children.Count >= 2)
                    {
                        Grid origControls = content.Children[0] as Grid;
                        PopupGallery gallery = content.Children[1] as PopupGallery;
                        if (origControls != null && gallery != null)
                        {
                            if (origControls.Children.Count >= 2)
                            {
                                gallery.CategorizedItemsSource = mLibaryImageCollection;
                                ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox textBox = origControls.Children[1] as ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox;
                                if (textBox != null)
                                {
                                    textBox.Tag = gallery;
                                    textBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(imageSearchBox_TextChanged);
                                    button.Tag = textBox;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the handlers added to the clone, so a disposed clone is no longer referenced by
        /// this window's handlers.
        /// </summary>
        void btnImages_CloneDisposed(object sender, ItemRoutedEventArgs<DependencyObject> e)
        {
            PopupButton button = e.Item as PopupButton;
            if (button != null)
            {
                button.PopupClosed -= btnImages_PopupClosed;
                ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox box = button.Tag as ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox;
                if (box != null)
                {
                    box.TextChanged -= imageSearchBox_TextChanged;
                }
            }
        }

        /// <summary>
        /// Clears the search box when the popup closes, deferred through the dispatcher. The
        /// resulting TextChanged resets the gallery filter to empty for the next opening.
        /// </summary>
        void btnImages_PopupClosed(object sender, RoutedEventArgs e)
        {
            PopupButton button = sender as PopupButton;
            if (button != null)
            {
                ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox box = button.Tag as ActiproSoftware.Windows.Controls.Ribbon.Controls.TextBox;
                if (box != null)
                {
                    Dispatcher.BeginInvoke(new Action(box.Clear));
                }
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The base handler runs first.
            base.OnPreviewKeyDown(e);
            // While a text box has focus, arrow keys move the caret and Escape is not used here.
            if (Keyboard.FocusedElement is System.Windows.Controls.TextBox) { return; }

            // Each arrow key builds a unit vector: Left gives (-1, 0) and Down gives (0, 1).
            // Escape ends format painting and produces no nudge.
            Point nudgeSize = new Point();
            if (e.Key == Key.Left) { nudgeSize.X = -1; }
            else if (e.Key == Key.Right) { nudgeSize.X = 1; }
            else if (e.Key == Key.Up) { nudgeSize.Y = -1; }
            else if (e.Key == Key.Down) { nudgeSize.Y = 1; }
            else if (e.Key == Key.Escape)
            {
                if (mUI.IsFormatPainting) { mUI.StopFormatPainter(true); }
            }

            if (nudgeSize.X != 0 || nudgeSize.Y != 0)
            {
                // Shift with an arrow resizes through NudgeSize, and a plain arrow moves through
                // Nudge. The key is marked handled only when the command can run, so otherwise it
                // reaches the focused control.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (mCommandTunneler.CanExecuteCommand(DiagramCommands.NudgeSize, nudgeSize))
                    {
                        mCommandTunneler.ExecuteCommand(DiagramCommands.NudgeSize, nudgeSize);
                        e.Handled = true;
                    }
                }
                else if (mCommandTunneler.CanExecuteCommand(DiagramCommands.Nudge, nudgeSize))
                {
                    mCommandTunneler.ExecuteCommand(DiagramCommands.Nudge, nudgeSize);
                    e.Handled = true;
                }
            }
        }
        
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);

            // Applies only while the mouse is captured by an element inside a DiagramControl, that
            // is, during a drag on the diagram.
            if (Mouse.Captured != null && TreeUtility.FindAncestor<DiagramControl>(Mouse.Captured as DependencyObject) != null)
            {
                // This prevents the diagram control from using the Alt key to show key tips and wrecking all existing selection state
                if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.System)
                {
                    e.Handled = true;
                }
            }
        }
        #endregion
      
        #region Private Methods
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // The palette diagram stays hidden. It only builds parts for drag copies and holds the
            // prototype DiagramInfo.
            paletteDiagram.Visibility = Visibility.Hidden;

            // Loaded can fire more than once, so the previous subscription is removed first. This
            // avoids attaching the handler twice and stops a replaced panel from reporting.
            if (mHookedPanel != null)
            {
                mHookedPanel.ScaleChanged -= mHookedPanel_ScaleChanged;
            }

            mHookedPanel = diagram.Panel as CustomPanel;
            if (mHookedPanel != null)
            {
                mHookedPanel.ScaleChanged += mHookedPanel_ScaleChanged;
            }
        }

        private void scaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Converts the slider's percent to a scale factor: 150 becomes 1.5.
            if (diagram.Panel != null) { diagram.Panel.Scale = scaleSlider.Value / 100; }
        }

        void mHookedPanel_ScaleChanged(object sender, EventArgs e)
        {
            if (!mIsScaling)
            {
                try
                {
                    mIsScaling = true;

                    if (diagram.Panel != null)
                    {
                        // Converts the panel scale to percent and clamps it to the slider range of
                        // 10 to 400. A scale of 0.05 gives 5 and is reset to 0.1, a scale of 5.0
                        // gives 500 and is reset to 4.0, and values inside the range are copied to
                        // the slider. Writing the scale here raises ScaleChanged again, which the
                        // flag ignores.
                        double value = diagram.Panel.Scale * 100;
                        if (value < scaleSlider.Minimum)
                        {
                            diagram.Panel.Scale = scaleSlider.Minimum / 100;
                        }
                        else if (value > scaleSlider.Maximum)
                        {
                            diagram.Panel.Scale = scaleSlider.Maximum / 100;
                        }
                        else
                        {
                            scaleSlider.Value = value;
                        }
                    }
                }
                finally
                {
                    mIsScaling = false;
                }
            }
        }

        private void diagram_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while the diagram is still building a selection, so the work runs once per
            // finished change.
            if (!diagram.IsBuildingSelection)
            {
                // Asks WPF to query CanExecute again so ribbon command states match the new
                // selection.
                CommandManager.InvalidateRequerySuggested();

                // Apply format painting
                if (mUI.IsFormatPainting && diagram.SelectedParts.Count > 0)
                {
                    // Format painting applies to the newly selected parts, and only when at least
                    // one part is selected.
                    mUI.ApplyFormatPainting();
                }
            }
        }
        
        private void btnFormatPainter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Toggle the pinned state on double click
            mUI.ToggleLockFormatPainter();
            // Marked handled so the double-click goes no further.
            e.Handled = true;
        }

        private void btnFormatPainter_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // If format painting, disable the mode
            // This happens when the user single-clicks while in format painter mode
            if (mUI.IsFormatPainting)
            {
                mUI.StopFormatPainter(true);
                // Marked handled so the click ends painting and does nothing else.
                e.Handled = true;
            }
        }
        
        private void this_CommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes every executed routed command to CommandUtility's event.
            CommandUtility.NotifyCommandExecuted(e.Command, e.Parameter);
        }

        private void command_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every standard command bound in the XAML is answered by the tunneler.
            mCommandTunneler.ProcessCanExecute(e);
        }

        private void command_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The tunneler also carries out every standard command bound in the XAML.
            mCommandTunneler.ProcessExecute(e);

        }

        #region Item Palette
        /// <summary>
        /// Read-only view of the static shape table, shared by all windows.
        /// </summary>
        public static ReadOnlyCollection<ShapePaletteItemInfo> PaletteShapes
        {
            get
            {
                return mPaletteShapeList;
            }
        }

        /// <summary>
        /// Static table of basic, flowchart and use-case shapes. Each entry has a category, a name,
        /// a shape and optional width and height multipliers. getPaletteItems uses only the entries
        /// in its normal-size set.
        /// </summary>
        private static ShapePaletteItemInfo[] mPaletteShapes = new ShapePaletteItemInfo[] 
        {
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_BasicShapes, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Rectangle, Shape.Rectangle) { HeightMultiplier = 0.5 }, 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_BasicShapes, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_RoundedRectangle, Shape.RoundedRectangle), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_BasicShapes, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Square, Shape.Square), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_BasicShapes, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Ellipse, Shape.Ellipse) { HeightMultiplier = 0.5 }, 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_BasicShapes, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Circle, Shape.Circle), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_BasicShapes, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Note, Shape.Note), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart1, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_StartEnd, Shape.StartEnd) { HeightMultiplier = 0.5 }, 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart1, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Process, Shape.Process), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart1, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Subroutine, Shape.Subroutine), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart1, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_InputOutput, Shape.InputOutput), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart1, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Decision, Shape.Decision), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart1, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Preparation, Shape.Preparation), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart1, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Connector, Shape.Connector) { WidthMultiplier = 0.6, HeightMultiplier = 0.6 }, 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Document, Shape.Document), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_MultiDocument, Shape.MultiDocument), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_StoredData, Shape.StoredData), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Database, Shape.Database), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_DiskStorage, Shape.DiskStorage), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_ManualOperation, Shape.ManualOperation), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_LoopLimit, Shape.LoopLimit), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Display, Shape.Display), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Delay, Shape.Delay), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_SummingJunction, Shape.SummingJunction), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Flowchart2, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_InternalStorage, Shape.InternalStorage), 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_UseCase, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_UseCase, Shape.UseCase) { HeightMultiplier = 0.75 }, 
            new ShapePaletteItemInfo(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_UseCase, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Actor, Shape.Actor), 
        };
        /// <summary>
        /// Wraps the array so callers cannot replace its entries.
        /// </summary>
        private static ReadOnlyCollection<ShapePaletteItemInfo> mPaletteShapeList = new ReadOnlyCollection<ShapePaletteItemInfo>(mPaletteShapes);

        /// <summary>
        /// Lazily yields category headers and prototypes in display order. Every prototype belongs
        /// to paletteInfo. Any numbers passed to PaletteItem after the name are preview extents,
        /// and null passes no value for that extent. The model sizes are set separately on each
        /// prototype.
        /// </summary>
        private IEnumerable<object> getPaletteItems(DiagramInfo paletteInfo)
        {
            // The placeholder image is looked up once by name and reused for the Image prototype.
            ImageSource imagePlaceholder = getImageByName("Image");
            yield return new PaletteCategoryHeader(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Annotations);
            // The annotation is 30 × 30 in the model and gets a 30 × 30 preview (100 × 0.3).
            yield return new PaletteItem(new DiagramAutoAnnotation(paletteInfo) { Width = 30, Height = 30, FontSize = 12, FontStyles = FontStyles.Bold }, "Annotation", PaletteItemWidth * 0.3, PaletteItemHeight * 0.3);
            yield return new PaletteItem(new StickyNote(paletteInfo) { Width = 150, Height = 150, FontSize = 14, FontStyles = FontStyles.Bold }, "Sticky Note");
            yield return new PaletteItem(new ArrowAnnotation(paletteInfo) { LineType = LineType.Direct, Points = new PointList(new Point[] { new Point(0, 0), new Point(PaletteItemWidth, PaletteItemHeight), }), ToArrowhead = Arrowhead.SolidTriangle, Color = Colors.Red, FontStyles = FontStyles.Bold, FontSize = 14, Thickness = 6 }, "Arrow");
            
            yield return new PaletteCategoryHeader(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_UIContainers);
            yield return new PaletteItem(new DiagramUIWindow(paletteInfo) { Text = "Window", Width = PaletteItemWidth * 4, Height = PaletteItemHeight * 3, ContentAlignment = System.Drawing.ContentAlignment.TopLeft }, "Window");
            yield return new PaletteItem(new DiagramBrowser(paletteInfo) { Text = "Browser\r\nhttp://www.example.com", Width = 400, Height = 400, ContentAlignment = System.Drawing.ContentAlignment.TopLeft }, "Browser");
            yield return new PaletteItem(new AppleIPadFrame(paletteInfo) { Text = "iPad", Width = PaletteItemWidth * 4, Height = PaletteItemHeight * 3 }, "iPad");
            yield return new PaletteItem(new DiagramTabControl(paletteInfo) { Text = "Tab 1\r\n(Settings)Tab 2", Width = PaletteItemWidth * 2, Height = PaletteItemHeight, ContentAlignment = System.Drawing.ContentAlignment.TopLeft }, "Tab Control");
            yield return new PaletteItem(new DiagramGroupBox(paletteInfo) { Text = "Group Box", Width = PaletteItemWidth, Height = PaletteItemHeight, ContentAlignment = System.Drawing.ContentAlignment.TopLeft }, "Group Box");
            yield return new PaletteItem(new DiagramPanel(paletteInfo) { Width = PaletteItemWidth, Height = PaletteItemHeight }, "Panel");
            yield return new PaletteItem(new DiagramAccordion(paletteInfo) { Text = "(Settings)Category 1\r\n(Settings)Category 2\r\n(Settings)Category 3", SelectedTabIndex = 1, Width = PaletteItemWidth, Height = PaletteItemHeight * 2, ContentAlignment = System.Drawing.ContentAlignment.TopLeft }, "Accordion");
            yield return new PaletteItem(new DiagramRibbon(paletteInfo) { Text = "Home\r\nTools", Image = getImageByName("White Software CD"), SelectedTabIndex = 0, Width = PaletteItemWidth * 3, Height = 112, ContentAlignment = System.Drawing.ContentAlignment.TopLeft }, "Ribbon");
            yield return new PaletteItem(new DiagramRibbonGroup(paletteInfo) { Text = "Group", Width = PaletteItemWidth, Height = 87 }, "Ribbon Group");

            yield return new PaletteCategoryHeader(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Controls);
            DiagramButton btn = new DiagramButton(paletteInfo) { Text = Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Button, Width = PaletteItemWidth, Height = 24 };
            // The button is 100 × 24 in the model, with a preview height of 40 (100 × 0.4).
            yield return new PaletteItem(btn, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Button, null, PaletteItemHeight * 0.4);
            yield return new PaletteItem(new DiagramSmallRibbonButton(paletteInfo) { Text = "Button", Width = PaletteItemWidth * 0.6, Height = 20, AutoSize = true, Image = getImageByName("Settings") }, "Small Ribbon Button");
            yield return new PaletteItem(new DiagramLargeRibbonButton(paletteInfo) { Text = "Button", Width = 54, Height = 64, Image = getImageByName("Settings") }, "Large Ribbon Button");
            yield return new PaletteItem(new DiagramRadioButton(paletteInfo) { Text = "Radio Button", Width = PaletteItemWidth, Height = 20 }, "Radio Button", null, PaletteItemHeight * 0.6);
            yield return new PaletteItem(new DiagramCheckBox(paletteInfo) { Text = "Check Box", Width = PaletteItemWidth, Height = 20 }, "Check Box", null, PaletteItemHeight * 0.6);
            yield return new PaletteItem(new DiagramLabel(paletteInfo) { Text = "Label", Width = PaletteItemWidth, Height = 16 }, "Label", null, PaletteItemHeight * 0.5);
            yield return new PaletteItem(new DiagramHyperlink(paletteInfo) { Text = "http://www.example.com", Width = PaletteItemWidth * 2, Height = 16 }, "Hyperlink", null, PaletteItemHeight * 0.5);
            yield return new PaletteItem(new DiagramTextBox(paletteInfo) { Text = "Text Box", Width = PaletteItemWidth, Height = PaletteItemHeight * 0.3 }, "Text Box", null, PaletteItemHeight * 0.3);
            yield return new PaletteItem(new DiagramTextArea(paletteInfo) { Text = "Text Area", Width = PaletteItemWidth, Height = PaletteItemHeight }, "Text Area");
            yield return new PaletteItem(new DiagramListBox(paletteInfo) { Text = "(Box)Item 1\r\n(Box)Item 2\r\n(Open Box)Item 3", Width = PaletteItemWidth, Height = PaletteItemHeight }, "List Box");
            yield return new PaletteItem(new DiagramTreeView(paletteInfo) { Text = "(Folder)Root I\r\n>(XML File)Item A\r\n>(Folder)Item B\r\n>>(JS File)Subitem 1\r\n+(Folder)Root II", Width = PaletteItemWidth * 1.5, Height = PaletteItemHeight }, "Tree View");
            yield return new PaletteItem(new DiagramDataGrid(paletteInfo) { Text = "Active;Name;Status;Code\r\n(+);Support;Alpha(V);4949-9292\r\n(-);Service;(Error)Error(V);6789-1234", Width = PaletteItemWidth * 3, Height = PaletteItemHeight * 2 }, "Data Grid");
            yield return new PaletteItem(new DiagramComboBox(paletteInfo) { Text = "(Green Info)Item 1\r\n(Green Info)Item 1\r\n(Black Info)Item 2", Width = PaletteItemWidth, Height = PaletteItemHeight * 0.2 }, "Combo Box", null, PaletteItemHeight * 0.3);
            yield return new PaletteItem(new DiagramProgressBar(paletteInfo) { Width = PaletteItemWidth, Height = PaletteItemHeight * 0.16, Value = 0.4 }, "Progress Bar", null, PaletteItemHeight * 0.3);
            yield return new PaletteItem(new DiagramSlider(paletteInfo) { Width = PaletteItemWidth, Height = PaletteItemHeight * 0.2 }, "Slider", null, PaletteItemHeight * 0.3);
            yield return new PaletteItem(new DiagramBreadcrumb(paletteInfo) { Text = "(Computer)Root\r\nItem\r\nSubitem", Width = PaletteItemWidth * 2, Height = 18 }, "Breadcrumb");
            yield return new PaletteItem(new DiagramMenuBar(paletteInfo) { Text = "File\r\nEdit\r\nView\r\nTools\r\n(Info)Help", Width = PaletteItemWidth * 3, Height = PaletteItemHeight * 0.2 }, "Menu Bar", null, PaletteItemHeight * 0.3);
            yield return new PaletteItem(new DiagramMenu(paletteInfo) { Text = "(Document)New\r\n(Folder)Open...\r\n-\r\n(Floppy)Save\r\nSave As...\r\n-\r\nExit", Width = PaletteItemWidth, Height = PaletteItemHeight }, "Menu");

            // Generic image prototype showing the placeholder image looked up at the start.
            yield return new PaletteItem(new DiagramImage(paletteInfo) { Image = imagePlaceholder, Width = PaletteItemWidth, Height = PaletteItemHeight }, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_Image);
            yield return new PaletteItem(new DiagramVerticalScrollBar(paletteInfo) { Width = PaletteItemWidth * 0.2, Height = PaletteItemHeight }, "Vertical Scrollbar", PaletteItemWidth * 0.2, null);
            yield return new PaletteItem(new DiagramHorizontalScrollBar(paletteInfo) { Width = PaletteItemWidth, Height = PaletteItemHeight * 0.2 }, "Horizontal Scrollbar", null, PaletteItemHeight * 0.2);
            yield return new PaletteItem(new DiagramVerticalSplitter(paletteInfo) { Width = 10, Height = PaletteItemHeight }, "Vertical Splitter", PaletteItemWidth * 0.2, null);
            yield return new PaletteItem(new DiagramHorizontalSplitter(paletteInfo) { Width = PaletteItemWidth, Height = 10 }, "Horizontal Splitter", null, PaletteItemHeight * 0.2);
            yield return new PaletteItem(new DiagramVerticalSeparator(paletteInfo) { Width = 10, Height = PaletteItemHeight }, "Vertical Separator", PaletteItemWidth * 0.2, null);
            yield return new PaletteItem(new DiagramHorizontalSeparator(paletteInfo) { Width = PaletteItemWidth, Height = 10 }, "Horizontal Separator", null, PaletteItemHeight * 0.2);
            yield return new PaletteItem(new DiagramCalendar(paletteInfo) { Width = PaletteItemWidth, Height = PaletteItemHeight }, "Calendar");
            yield return new PaletteItem(new DiagramFormatBar(paletteInfo) { Width = PaletteItemWidth * 3, Height = PaletteItemHeight * 0.25 }, "Format Toolbar", null, 70);
            yield return new PaletteItem(new DiagramTagCloud(paletteInfo) { Text = "Lorem\r\nIpsum\r\nDolor", Width = PaletteItemWidth * 2.5, Height = PaletteItemHeight * 1.8, FontSize = 14 }, "Tag Cloud");
            yield return new PaletteItem(new LoremIpsum(paletteInfo) { Width = 350, Height = 115 }, "Lorem Ipsum", null, 50);


            yield return new PaletteCategoryHeader(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Charts);

            // Chart entries are image prototypes with a solid border and white background, each
            // showing a named library image.
            yield return new PaletteItem(new DiagramImage(paletteInfo) { Image = getImageByName("Column Chart"), Width = PaletteItemWidth, Height = PaletteItemHeight, BorderStyle = LineStyle.Solid, BackgroundColor = Colors.White }, "Column Chart");
            yield return new PaletteItem(new DiagramImage(paletteInfo) { Image = getImageByName("Bar Chart"), Width = PaletteItemWidth, Height = PaletteItemHeight, BorderStyle = LineStyle.Solid, BackgroundColor = Colors.White }, "Bar Chart");
            yield return new PaletteItem(new DiagramImage(paletteInfo) { Image = getImageByName("Line Chart"), Width = PaletteItemWidth, Height = PaletteItemHeight, BorderStyle = LineStyle.Solid, BackgroundColor = Colors.White }, "Line Chart");
            yield return new PaletteItem(new DiagramImage(paletteInfo) { Image = getImageByName("Pie Chart"), Width = PaletteItemWidth, Height = PaletteItemHeight, BorderStyle = LineStyle.Solid, BackgroundColor = Colors.White }, "Pie Chart");

            yield return new PaletteCategoryHeader(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Shapes);
            // Only shapes in this set get an entry in the Shapes category; the other table entries
            // yield nothing here.
            HashSet<Shape> shapesWithNormalSize = new HashSet<Shape>(new Shape[] { Shape.Rectangle, Shape.RoundedRectangle, Shape.Ellipse, Shape.Square, Shape.Circle, Shape.Actor });
            foreach (ShapePaletteItemInfo info in DiagramWindow.PaletteShapes)
            {
                if (shapesWithNormalSize.Contains(info.Shape))
                {
                    
                    //width/height are used to PROPORTON the shape within the sent width/height. can introduce wierdness if the text content doesnt match.
                    DiagramShape curShape = new DiagramShape(paletteInfo);
                    curShape.Shape = info.Shape;
                    // Model size and preview size use the same multipliers: Ellipse becomes 100 ×
                    // 50 and Circle 100 × 100.
                    curShape.Width = PaletteItemWidth * info.WidthMultiplier;
                    curShape.Height = PaletteItemHeight * info.HeightMultiplier;
                    
                    if (curShape.Shape == Shape.Actor)
                    {
                        // The Actor shape places its text at the bottom centre.
                        curShape.ContentAlignment = System.Drawing.ContentAlignment.BottomCenter;
                    }
                    
                    yield return new PaletteItem(curShape, info.Name, PaletteItemWidth * info.WidthMultiplier, PaletteItemHeight * info.HeightMultiplier);
                }


            }
            yield return new PaletteCategoryHeader(Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Category_Lines);
            // Line prototypes are defined by points inside a 100 × 100 box. addSelectedPaletteItem
            // rescales those points to the target bounds.
            yield return new PaletteItem(new DiagramLine(paletteInfo) { LineType = LineType.Direct, Points = new PointList(new Point[] { new Point(0, 0), new Point(PaletteItemWidth, PaletteItemHeight), }), ToArrowhead = Arrowhead.SolidTriangle }, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_DirectLine);
            yield return new PaletteItem(new DiagramLine(paletteInfo) { LineType = LineType.Curved, Points = new PointList(new Point[] { new Point(0, 0), new Point(PaletteItemWidth * 0.5, PaletteItemHeight * 0.15), new Point(PaletteItemWidth * 0.85, PaletteItemHeight * 0.5), new Point(PaletteItemWidth, PaletteItemHeight), }), ToArrowhead = Arrowhead.SolidTriangle }, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_CurvedLine);
            yield return new PaletteItem(new DiagramLine(paletteInfo) { LineType = LineType.Routed, Points = new PointList(new Point[] { new Point(0, 0), new Point(0, PaletteItemHeight * 0.5), new Point(PaletteItemWidth, PaletteItemHeight * 0.5), new Point(PaletteItemWidth, PaletteItemHeight), }), ToArrowhead = Arrowhead.SolidTriangle }, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_RoutedLine);
            yield return new PaletteItem(new DiagramLine(paletteInfo) { LineType = LineType.RoutedWithRoundCorner, Points = new PointList(new Point[] { new Point(0, 0), new Point(PaletteItemWidth * 0.5, PaletteItemHeight * 0.15), new Point(PaletteItemWidth * 0.85, PaletteItemHeight * 0.5), new Point(PaletteItemWidth, PaletteItemHeight), }), ToArrowhead = Arrowhead.SolidTriangle }, Ralbevio.LannoRex.Sketch.Properties.Resources.DiagramPalette_Item_RoutedRoundedLine);
        }

        private static ImageSource getImageByName(string name)
        {
            // Wraps the name in parentheses, the same prefix form that texts such as
            // "(Settings)Tab 2" use, and resolves it through DiagramTextHelper. Any change the
            // helper makes to the prefix is discarded.
            string prefix = "(" + name + ")";
            return DiagramTextHelper.GetPrefixImage(ref prefix);
        }

        internal ModelObject GetPrototypeForItem(ModelObject modelObject)
        {
            // Rejects a null model object.
            if (modelObject == null) { throw new ArgumentNullException("modelObject"); }

            Type modelObjectType = StyleHelper.GetTypeForObject(modelObject);

            ModelObject paletteItem = null;

            // The palette source is cast directly, so this throws if the palette's ItemsSource is
            // not a PaletteItemCollection.
            foreach (object rawPaletteItem in ((PaletteItemCollection)palette.ItemsSource).GetRawList())
            {
                PaletteItem pItem = rawPaletteItem as PaletteItem;
                if (pItem != null)
                {
                    Type pItemType = StyleHelper.GetTypeForObject(pItem.Item);
                    // An exact type match is returned at once. Otherwise the loop remembers the
                    // last prototype whose type has the same simple name, and returns null when
                    // nothing matches.
                    if(modelObjectType == pItemType) return pItem.Item;  // only exact for custom ones. if we have to do anything else, we move type hinting to model object

                    if (pItemType.Name == modelObjectType.Name)
                    {
                        paletteItem = pItem.Item;
                    }
                }
            }

            return paletteItem;

        }

        private void initializePalette()
        {
            // All prototypes share one DiagramInfo. It is also the page shown by the hidden
            // paletteDiagram and the owner of the prototype group and linking line.
            DiagramInfo paletteInfo = new DiagramInfo();
            diagram.CommandHandler.PrototypeGroup = new DiagramGroup(paletteInfo);
            PaletteItemCollection items = new PaletteItemCollection();
            // SetContents runs the iterator; the loop below walks the collection's items.
            items.SetContents(getPaletteItems(paletteInfo));

            //Ensure the annotation prototype object is last, so that other items use auto-annotations
            DiagramAutoAnnotation curAnnotation = null;

            foreach (object currentObject in items)
            {
                PaletteItem pItem = currentObject as PaletteItem;

                if (pItem != null)
                {
                    DiagramItem dItem = pItem.Item as DiagramItem;
                    if (dItem != null)
                    {
                        // The annotation prototype is kept aside and styled after the loop.
                        DiagramAutoAnnotation annotation = dItem as DiagramAutoAnnotation;
                        if (annotation != null)
                        {
                            curAnnotation = annotation;
                        }
                        else
                        {
                            // Copies the diagram's current auto-style values onto the prototype,
                            // so new items start with the current styles.
                            diagram.CopyAutoStyleValues(dItem);
                        }

                        paletteInfo.Items.Add(dItem);
                    }
                    else
                    {
                        // Prototypes that are not items are checked as lines; anything else is
                        // ignored.
                        DiagramLine dLine = pItem.Item as DiagramLine;
                        if (dLine != null)
                        {
                            diagram.CopyAutoStyleValues(dLine);
                            paletteInfo.Lines.Add(dLine);
                        }
                    }
                }
            }

            if (curAnnotation != null)
            {
                diagram.CopyAutoStyleValues(curAnnotation);
            }

            palette.ItemsSource = items;
            paletteDiagram.DiagramInfo = paletteInfo;
            // The prototype line for links drawn on the diagram also belongs to paletteInfo.
            diagram.PrototypeLinkingLine = new DiagramLine(paletteInfo);
        }

        private void btnClearPaletteSearch_Click(object sender, ExecuteRoutedEventArgs e)
        {
            // Clearing raises TextChanged, which resets the palette filter.
            this.txtSearchPalette.Clear();
        }

        private void txtSearchPalette_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            PaletteItemCollection collection = palette.ItemsSource as PaletteItemCollection;
            if (collection != null)
            {
                // Filters the palette by the search text; a source of another type is left alone.
                collection.SetFilter(txtSearchPalette.Text);
            }
        }

        private void palette_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter adds the selected entry; with nothing selected, addSelectedPaletteItem
                // does nothing.
                addSelectedPaletteItem(palette.SelectedItem as PaletteItem);
            }
        }

        private void palette_ItemClick(object sender, PaletteItemClickEventArgs e)
        {
            addSelectedPaletteItem(e.Item);
        }

        private void addSelectedPaletteItem(PaletteItem paletteItem)
        {
            if(paletteItem != null)
            {
                DiagramItem parent;
                // GetNewItemPosition returns the target bounds and, through parent, the container
                // item to nest in, or null.
                Rect bounds = mUI.GetNewItemPosition(paletteItem.Item, out parent);

                DiagramItem diagramItem = paletteItem.Item as DiagramItem;
                if (diagramItem != null)
                {
                    // The prototype is cloned and moved to the active page, so the prototype
                    // itself never enters a page.
                    diagramItem = diagramItem.Clone();
                    diagramItem.AssignDiagram(diagram.DiagramInfo);
                    diagramItem.Location = bounds.TopLeft;

                    // A uniform scale fits the item inside the bounds and keeps its proportions.
                    // Max with 1 avoids dividing by zero for zero sizes. A 100 × 50 item placed
                    // into 200 × 120 gives min(2, 2.4) = 2, so it becomes 200 × 100.
                    double scale = Math.Min(bounds.Width / Math.Max(diagramItem.Width, 1), bounds.Height / Math.Max(diagramItem.Height, 1));

                    diagramItem.Width *= scale;
                    diagramItem.Height *= scale;

                    // if snap to grid is on, make sure we put it in a size that will lock to grid because of template bug
                    // not sure this could ever actually get as low as the grid size, but its theoretically possible if it was a
                    // TINY palette item and grid was really low
                    diagramItem.Width = snapSize(diagram.DiagramInfo, diagramItem.Width);
                    diagramItem.Height = snapSize(diagram.DiagramInfo, diagramItem.Height);

                    // Adding the node, applying its style and linking it to a parent happen in one
                    // transaction, so they form one undo step named by the resource text.
                    using (ModelTransaction tx = diagram.CreateTransaction(Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_AddItem))
                    {
                        diagram.Model.AddNode(diagramItem);
                        diagram.ApplyAutoStyle(diagramItem);

                        // setup container relationship
                        if(parent != null)
                        {
                            // The parent link is recorded in both directions: the child's
                            // ParentGroupId and the parent's SubitemIds.
                            diagramItem.ParentGroupId = parent.Id;
                            parent.SubitemIds.Add(diagramItem.Id);
                        }

                        tx.Commit();
                    }

                    // The node is looked up through the part manager so it can be selected and the
                    // diagram focused.
                    Northwoods.GoXam.Node node = diagram.PartManager.AddNodeForData(diagramItem, diagram.Model);
                    if (node != null)
                    {
                        diagram.SelectedPart = node;
                        diagram.Focus();
                    }
                }
                else
                {
                    DiagramLine line = paletteItem.Item as DiagramLine;
                    if (line != null)
                    {
                        line = line.Clone();
                        line.AssignDiagram(diagram.DiagramInfo);

                        // Finds the bounding box of the line's points. X and Y start at the
                        // largest double, and width and height start at 0. For points (0,0) and
                        // (100,100), the first point sets X and Y to 0 and the second sets width
                        // and height to 100, giving (0, 0, 100, 100).
                        Rect pointBounds = new Rect(double.MaxValue, double.MaxValue, 0, 0);
                        foreach (Point point in line.Points)
                        {
                            if (point.X < pointBounds.X) pointBounds.X = point.X;
                            if (point.X > pointBounds.Right) pointBounds.Width = point.X - pointBounds.X;
                            if (point.Y < pointBounds.Y) pointBounds.Y = point.Y;
                            if (point.Y > pointBounds.Bottom) pointBounds.Height = point.Y - pointBounds.Y;
                        }

                        // The line is scaled uniformly into the bounds. With bounds of 150 × 150
                        // and point bounds of 100 × 100 the scale is 1.5, so point (100,100) maps
                        // to (bounds.X + 150, bounds.Y + 150).
                        double scale = Math.Min(bounds.Width / Math.Max(pointBounds.Width, 1), bounds.Height / Math.Max(pointBounds.Height, 1));

                        Point[] newPoints = new Point[line.Points.Count];

                        for (int i = 0; i < newPoints.Length; i++)
                        {
                            Point point = line.Points[i];
                            newPoints[i] = new Point(bounds.X + (point.X - pointBounds.X) * scale, bounds.Y + (point.Y - pointBounds.Y) * scale);
                        }
                        line.Points = new PointList(newPoints);

                        // The line is added in one named transaction. The model is cast to a
                        // GraphLinksModel with DiagramItem nodes and long keys, and that cast
                        // throws for any other model type.
                        using (ModelTransaction tx = diagram.CreateTransaction(Ralbevio.LannoRex.Sketch.Properties.Resources.Diagram_Edit_AddLine))
                        {
                            ((GraphLinksModel<DiagramItem, long, string, DiagramLine>)diagram.Model).AddLink(line);
                            diagram.ApplyAutoStyle(line);
                            tx.Commit();
                        }

                        Northwoods.GoXam.Link link = diagram.PartManager.AddLinkForData(line, diagram.Model);
                        if (link != null)
                        {
                            // The route is invalidated so the drawn path is recomputed from the
                            // new points.
                            link.Route.InvalidateRoute();
                            diagram.SelectedPart = link;
                            diagram.Focus();
                        }
                    }
                }
            }
        }

        private double snapSize(DiagramInfo info, double size)
        {
            // With snap to grid on, the size moves up to a grid multiple: with grid 10, a size of
            // 95 becomes 100 and a size of 100 becomes 110. With other snap modes the size is
            // unchanged.
            if (info.SnapMode == DiagramSnapMode.SnapToGrid)
            {
                size += info.GridSize - (size % info.GridSize);
            }
            return size;
        }

        private void mDragController_QueryBeginDrag(object sender, BeginDragEventArgs e)
        {
            // MouseDownSelectedItem is the palette entry that was pressed. With no entry, no data
            // is set.
            PaletteItem item = palette.MouseDownSelectedItem;
            if (item != null)
            {
                Northwoods.GoXam.Part newPart;

                // A temporary part is built in the hidden palette diagram: a node for an item, a
                // link for anything else.
                if (item.Item is DiagramItem)
                {
                    newPart = paletteDiagram.PartManager.AddNodeForData(item.Item, paletteDiagram.Model);
                }
                else
                {
                    newPart = paletteDiagram.PartManager.AddLinkForData(item.Item, paletteDiagram.Model);
                }

                // CopyParts produces separate copies. Copied nodes are sized to the target page's
                // grid, not the palette's.
                IDataCollection copy = paletteDiagram.PartManager.CopyParts(new Northwoods.GoXam.Part[] { newPart }, null).Copies;
                if (copy.Nodes != null)
                {
                    foreach (object curNodeObject in copy.Nodes)
                    {
                        DiagramItem curNode = curNodeObject as DiagramItem;
                        if (curNode != null)
                        {
                            // if snap to grid is on, make sure we put it in a size that will lock to grid because of template bug
                            // not sure this could ever actually get as low as the grid size, but its theoretically possible if it was a
                            // TINY palette item and grid was really low
                            curNode.Width = snapSize(diagram.DiagramInfo, curNode.Width);
                            curNode.Height = snapSize(diagram.DiagramInfo, curNode.Height);
                        }
                    }
                }
                

                // The copy is stored under the target model's data format so the diagram accepts
                // the drop, and only the copy effect is allowed.
                e.Data.SetData(diagram.Model.DataFormat, copy);
                e.AllowedEffects = DragDropEffects.Copy;
            }
        }

        #endregion

        #region Code for dynamically added ribbon controls

        private void editBox_Initialized(object sender, EventArgs e)
        {
            // Clones of the edit box are registered with DiagramUI when created and removed when
            // disposed.
            ParameterDoubleEditBox box = (ParameterDoubleEditBox)sender;
            box.AddHandler(CloneService.CloneCreatedEvent, new EventHandler<DependencyObjectItemRoutedEventArgs>(editBox_CloneCreated));
            box.AddHandler(CloneService.CloneDisposedEvent, new EventHandler<DependencyObjectItemRoutedEventArgs>(editBox_CloneDisposed));
        }

        void editBox_CloneCreated(object sender, ItemRoutedEventArgs<DependencyObject> e)
        {
            ParameterDoubleEditBox newBox = e.Item as ParameterDoubleEditBox;
            if (newBox != null)
            {
                // A new toolbar clone drives DiagramUI commands like the original box.
                this.mUI.AddCustomCommandControl(newBox);
            }
        }

        void editBox_CloneDisposed(object sender, ItemRoutedEventArgs<DependencyObject> e)
        {
            ParameterDoubleEditBox newBox = e.Item as ParameterDoubleEditBox;
            if (newBox != null)
            {
                // A disposed clone is removed so DiagramUI stops updating it.
                this.mUI.RemoveCustomCommandControl(newBox);
            }
        }

        private void btnUndoRedo_Initialized(object sender, EventArgs e)
        {
            // Lets toolbar clones of the undo and redo buttons get their own drop-down lists.
            SplitButton button = (SplitButton)sender;
            button.AddHandler(CloneService.CloneCreatedEvent, new EventHandler<DependencyObjectItemRoutedEventArgs>(btnUndoRedo_CloneCreated));
            button.AddHandler(CloneService.CloneDisposedEvent, new EventHandler<DependencyObjectItemRoutedEventArgs>(btnUndoRedo_CloneDisposed));
            // The original gets its drop-down list and popup-opening handler the same way.
            btnUndoRedo_CloneCreated(button, new DependencyObjectItemRoutedEventArgs(CloneService.CloneCreatedEvent, button));
        }
                
        private void btnUndoRedo_CloneCreated(object sender, ItemRoutedEventArgs<DependencyObject> e)
        {
            SplitButton button = e.Item as SplitButton;
            if (button != null)
            {
                // Each clone gets a new ActionList popup that uses the undo item template and is
                // at least 160 wide. The button's Tag chooses the count text format and the
                // popup-opening handler.
                ActionList list = new ActionList();
                list.list.ItemTemplate = (DataTemplate)FindResource("UndoItemTemplate");
                list.MinWidth = 160;
                list.ItemSelected += new EventHandler<ItemSelectedEventArgs>(undoRedoDropDown_ItemSelected);
                button.PopupContent = list;
                if ((button.Tag as string) == "Undo")
                {
                    list.CountConverterFormat = Ralbevio.LannoRex.Sketch.Properties.Resources.Undo_ActionCountFormat;
                    button.PopupOpening += new EventHandler<CancelRoutedEventArgs>(this.btnUndo_PopupOpening);
                }
                else if ((button.Tag as string) == "Redo")
                {
                    list.CountConverterFormat = Ralbevio.LannoRex.Sketch.Properties.Resources.Redo_ActionCountFormat;
                    button.PopupOpening += new EventHandler<CancelRoutedEventArgs>(this.btnRedo_PopupOpening);
                }
            }
        }

        private void btnUndoRedo_CloneDisposed(object sender, ItemRoutedEventArgs<DependencyObject> e)
        {
            SplitButton button = e.Item as SplitButton;
            if (button != null)
            {
                if ((button.Tag as string) == "Undo")
                {
                    // Removes the opening handler that matches the clone's Tag.
                    button.PopupOpening -= this.btnUndo_PopupOpening;
                }
                else if ((button.Tag as string) == "Redo")
                {
                    button.PopupOpening -= this.btnRedo_PopupOpening;
                }
            }
        }

        private void undoRedoDropDown_ItemSelected(object sender, ItemSelectedEventArgs e)
        {
            // Starts at the sender and climbs the logical tree until it reaches a SplitButton. If
            // there is none, nothing happens.
            DependencyObject dp = sender as DependencyObject;
            SplitButton button = dp as SplitButton;
            while (dp != null && button == null)
            {
                dp = LogicalTreeHelper.GetParent(dp);
                button = dp as SplitButton;
            }
            if (button != null)
            {
                // Closes the popup, then runs UndoTo or RedoTo, chosen by Tag, with the selected
                // edit as parameter, but only if the tunneler says it can run.
                button.IsPopupOpen = false;
                RoutedCommand cmd;
                if ((button.Tag as string) == "Undo")
                {
                    cmd = DiagramCommands.UndoTo;
                }
                else if ((button.Tag as string) == "Redo")
                {
                    cmd = DiagramCommands.RedoTo;
                }
                else
                {
                    cmd = null;
                }
                if (cmd != null)
                {
                    if (mCommandTunneler.CanExecuteCommand(cmd, e.SelectedItem))
                    {
                        mCommandTunneler.ExecuteCommand(cmd, e.SelectedItem);
                    }
                }
            }
        }

        private void btnUndo_PopupOpening(object sender, CancelRoutedEventArgs e)
        {
            SplitButton button = sender as SplitButton;
            if (button != null)
            {
                ActionList list = (ActionList)button.PopupContent;
                // Rebuilds the list on each opening: up to ten edits from the current undo index
                // backwards, newest first. Index 14 lists 14 down to 5, and index 3 lists 3 down
                // to 0.
                list.Items.Clear();
                if (diagram.Model.UndoManager.EditToUndo != null)
                {
                    if(diagram.Model.UndoManager.UndoEditIndex >= 0)
                    {
                        for (int i = diagram.Model.UndoManager.UndoEditIndex; i >= Math.Max(diagram.Model.UndoManager.UndoEditIndex - 9, 0); i--)
                        {
                            list.Items.Add(diagram.Model.UndoManager.CompoundEdits[i]);
                        }
                    }
                }
            }
        }

        private void btnRedo_PopupOpening(object sender, CancelRoutedEventArgs e)
        {
            SplitButton button = sender as SplitButton;
            if (button != null)
            {
                ActionList list = (ActionList)button.PopupContent;
                list.Items.Clear();
                if (diagram.Model.UndoManager.EditToRedo != null)
                {
                    // Lists up to ten edits after the undo index, capped at the last edit. With 20
                    // edits and index 14, it lists 15 to 19.
                    for (int i = diagram.Model.UndoManager.UndoEditIndex + 1; i <= Math.Min(diagram.Model.UndoManager.CompoundEdits.Count - 1, diagram.Model.UndoManager.UndoEditIndex + 10); i++)
                    {
                        list.Items.Add(diagram.Model.UndoManager.CompoundEdits[i]);
                    }
                }
            }
        }

        private void cboFontName_Initialized(object sender, EventArgs e)
        {
            ((UIElement)sender).AddHandler(CloneService.CloneCreatedEvent, new EventHandler<DependencyObjectItemRoutedEventArgs>(cboFontName_CloneCreated));
            ((UIElement)sender).AddHandler(CloneService.CloneDisposedEvent, new EventHandler<DependencyObjectItemRoutedEventArgs>(cboFontName_CloneDisposed));
        }

        private void cboFontName_CloneCreated(object sender, DependencyObjectItemRoutedEventArgs e)
        {
            // A cloned font combo box gets the same selection handler as the original.
            ActiproSoftware.Windows.Controls.Ribbon.Controls.ComboBox box = e.Item as ActiproSoftware.Windows.Controls.Ribbon.Controls.ComboBox;
            if (box != null)
            {
                box.SelectionChanged += new SelectionChangedEventHandler(cboFontName_SelectionChanged);
            }
        }

        private void cboFontName_CloneDisposed(object sender, DependencyObjectItemRoutedEventArgs e)
        {
            ActiproSoftware.Windows.Controls.Ribbon.Controls.ComboBox box = e.Item as ActiproSoftware.Windows.Controls.Ribbon.Controls.ComboBox;
            if (box != null)
            {
                // Removes the selection handler from a disposed clone.
                box.SelectionChanged -= new SelectionChangedEventHandler(cboFontName_SelectionChanged);
            }
        }

        private void cboFontName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        #endregion
        #endregion
        
        #region Interface Scope Members
        /// <summary>
        /// Returns a value indicating whether the current interface scope can execute the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameter">The command parameter.</param>
        /// <returns><c>true</c> if the command can be executed; otherwise, <c>false</c>.</returns>
        public bool CanExecuteCommand(ICommand command, object parameter)
        {
            // Always false: the window does not run commands through this method.
            return false;
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameter">The command parameter.</param>
        /// <returns><c>true</c> if the command was executed; otherwise, <c>false</c>.</returns>
        public bool ExecuteCommand(ICommand command, object parameter)
        {
            // Always false: nothing is executed here.
            return false;
        }

        /// <summary>
        /// Returns a value indicating whether the specified command is the final interface's scope command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>
        /// <c>true</c> if the command is the final interface scope command; otherwise, <c>false</c>.
        /// </returns>
        public bool IsFinalInterfaceScope(ICommand command)
        {
            // Always false for every command.
            return false;
        }
        #endregion

        #region Ribbon Contextual Tabs

        private void mUI_DiagramStateChanged(object sender, EventArgs e)
        {
            // Any change in diagram state forgets the remembered contextual tab.
            mSavedContextualTab = null;
        }

        /// <summary>
        /// Because this ribbon still uses ScopedCommands, the ribbon's ActivateTabGroup command will be captured by the standard tunneler and only executed
        /// on the window object, as opposed to the command being handed off to the contextual tab groups.  This handler is bound on the window for this
        /// specific diagram command so that the commands are properly passed through to the ContextualTabGroup objects. 
        /// </summary>
        private void uiCommands_ActivateSpecialContext_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Finds the first contextual group whose IsActive binding carries a matching converter
            // parameter. If that group is active, its first tab is selected and the command is
            // handled; if not, it stays unhandled. The search stops at the first match either way.
            if (e.Parameter is DiagramSpecialContexts)
            {
                DiagramSpecialContexts context = (DiagramSpecialContexts)e.Parameter;
                foreach (ContextualTabGroup curGroup in ribbon.ContextualTabGroups)
                {
                    Binding binding = BindingOperations.GetBinding(curGroup, ContextualTabGroup.IsActiveProperty);
                    if (binding != null)
                    {
                        if (binding.ConverterParameter is DiagramSpecialContexts && ((DiagramSpecialContexts)binding.ConverterParameter) == context)
                        {
                            if (curGroup.IsActive)
                            {
                                ribbon.SelectedTab = (Tab)curGroup.Items[0];
                                e.Handled = true;
                            }
                            break;
                        }
                    }
                }
            }
        }

        private void ribbon_SelectedTabChanged(object sender, ActiproSoftware.Windows.PropertyChangedRoutedEventArgs<Tab> e)
        {
            // Starts as true, so leaving an ordinary tab, or a tab whose group is still active,
            // never remembers it.
            bool contextualTabGroupActive = true;
            if (e.OldValue != null && e.OldValue.IsContextualTab)
            {
                foreach (ContextualTabGroup curGroup in ribbon.ContextualTabGroups)
                {
                    if (curGroup.Items.Contains(e.OldValue))
                    {
                        contextualTabGroupActive = curGroup.IsActive;
                        break;
                    }
                }
            }
            // Leaving a tab whose contextual group is now inactive for an ordinary tab remembers
            // that tab. Any other change forgets it, and arriving on a contextual tab records the
            // id of that tab's context.
            if (!contextualTabGroupActive && !e.NewValue.IsContextualTab)
            {
                mSavedContextualTab = e.OldValue;
            }
            else
            {
                mSavedContextualTab = null;
                if (e.NewValue.IsContextualTab)
                {
                    DiagramSpecialContexts? context = getTabSpecialContexts(e.NewValue);
                    if (context.HasValue)
                    {
                        mSavedContextualTabObjectId = mUI.GetSpecialContextId(context.Value);
                    }
                }
            }
        }

        private DiagramSpecialContexts? getTabSpecialContexts(Tab tab)
        {
            // Maps a contextual tab to its special context through the converter parameter of its
            // group's IsActive binding. Non-contextual tabs, groups without that binding and other
            // parameter types give null. The search stops at the group that contains the tab.
            if (tab != null && tab.IsContextualTab)
            {
                foreach (ContextualTabGroup curGroup in ribbon.ContextualTabGroups)
                {
                    if (curGroup.Items.Contains(tab))
                    {
                        Binding binding = BindingOperations.GetBinding(curGroup, ContextualTabGroup.IsActiveProperty);
                        if (binding != null)
                        {
                            if (binding.ConverterParameter is DiagramSpecialContexts)
                            {
                                return (DiagramSpecialContexts)binding.ConverterParameter;
                            }
                        }
                        break;
                    }
                }
            }
            return null;
        }

        private void CommandUtility_CommandExecuted(object sender, CommandEventArgs e)
        {
            // Any executed command forgets the remembered contextual tab.
            mSavedContextualTab = null;
        }

        void this_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Runs only for SpecialContexts updates. The remembered tab is selected again when the
            // id for its context now equals the saved id, for example when the same object comes
            // back into context.
            if (e.Property == DiagramWindow.SpecialContextsProperty)
            {
                if (mSavedContextualTab != null && mSavedContextualTabObjectId != null)
                {
                    DiagramSpecialContexts? oldContext = getTabSpecialContexts(mSavedContextualTab);
                    if (oldContext.HasValue)
                    {
                        object newContextId = mUI.GetSpecialContextId(oldContext.Value);
                        if (mSavedContextualTabObjectId.Equals(newContextId))
                        {
                            ribbon.SelectedTab = mSavedContextualTab;
                        }
                    }
                }
            }
        }

        private void mUI_SpecialContextIdChanged(object sender, EventArgs e)
        {
            // When the selected tab is contextual, its saved id is refreshed to the id DiagramUI
            // now reports.
            DiagramSpecialContexts? currentContext = getTabSpecialContexts(ribbon.SelectedTab);
            if (currentContext.HasValue)
            {
                mSavedContextualTabObjectId = mUI.GetSpecialContextId(currentContext.Value);
            }
        }
        #endregion

        /// <summary>
        /// Turns the IsFormatPainting flag into the format painter cursor, or into null when
        /// painting is off.
        /// </summary>
        private class CursorConverter : IValueConverter
        {
            /// <summary>
            /// Static cache shared by every converter instance, so the cursor is loaded only once.
            /// </summary>
            private static System.Windows.Input.Cursor mFormatPainterCursor;

            object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is bool)
                {
                    bool mode = (bool)value;
                    if (mode)
                    {
                        if (mFormatPainterCursor == null)
                        {
                            // The cursor is built from resource bytes, and the stream is disposed
                            // once it has been read.
                            using (MemoryStream stream = new MemoryStream(Ralbevio.LannoRex.Sketch.Properties.Resources.ShapeFormatPainterCursor))
                            {
                                mFormatPainterCursor = new System.Windows.Input.Cursor(stream);
                            }
                        }
                        return mFormatPainterCursor;

                    }
                    else
                    {
                        // When painting is off the result is null.
                        return null;
                    }
                }
                else
                {
                    // Any value that is not a bool leaves the target unchanged.
                    return Binding.DoNothing;
                }
            }

            object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The binding is one-way, so conversion back never changes the source.
                return Binding.DoNothing;
            }
        }
        
        #region Fields
        /// <summary>
        /// Image collection shared by every image gallery, including those on toolbar clones.
        /// </summary>
        private LIbraryImageCollection mLibaryImageCollection;
        #endregion

        private void initializeUpdater()
        {
            // Gets the updater, gives it the context and starts the background check.
            mUpdater = Updater.GetUpdater();
            mUpdater.Context = Context;
            mUpdater.InitiateBackgroundCheck(true);
        }

        public void Dispose()
        {
            // Disposes the context first, then the updater.
            if (Context != null)
            {
                Context.Dispose();
            }
            if (mUpdater != null)
            {
                mUpdater.Dispose();
            }
        }
    }
}
