/*
 * Builds, once per process, every command the diagram's ribbon, menus and key bindings route
 * through, and hands each out from a get-only static property. Each RibbonCommand is made in a
 * static field from positional arguments: the command name, the owner type, a label from
 * Properties.Resources, then optional slots. The optional slots are an image path ending in 32, a
 * plain image path, a description, and a gesture collection, and trailing slots may be dropped.
 * The four colour commands are BrushCollectionCommand instances, which take an extra brush
 * argument, and the static constructor then sets their CurrentBrush after every field initializer
 * has run. UndoTo and RedoTo are plain RoutedUICommands and ActivateSpecialContext is a bare
 * RoutedCommand, so none of these three has ribbon images. No call order is needed from callers:
 * touching any member runs the whole initialization first.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using Ralbevio.LannoRex.Sketch.ObjectModel.MockupElements;

namespace Ralbevio.LannoRex.Sketch.UI
{
    /// <summary>
    /// A static class that contains references to the commands used by the diagram.
    /// </summary>
    /// <remarks>
    /// This class is a bit cumbersome.  Most property references will look similar to this:
    /// <code>
    ///     private static readonly RibbonCommand mYourCommand = new RibbonCommand("YourCommand", typeof(DiagramCommands), Resources.DiagramCommands_YourCommand_Name);
    ///     /// &lt;summary&gt;
    ///     /// This will be used as the name of the command.
    ///     /// &lt;/summary&gt;
    ///     public static RibbonCommand YourCommand
    ///     {
    ///         get { return mYourCommand; }
    ///     }
    /// </code>
    /// </remarks>
    public static class DiagramCommands
    {
        #region Routed UI Commands

        /// <summary>
        /// RoutedUICommand takes its display text first and its name second, the reverse of the
        /// RibbonCommand calls below, which put the name first. Swapping the first two arguments
        /// here would show the literal "UndoTo" as the command's text. It has no image, description
        /// or gesture, only text, name and owner.
        /// </summary>
        private static RoutedUICommand mUndoTo = new RoutedUICommand(Properties.Resources.DiagramCommands_UndoTo_Name, "UndoTo", typeof(DiagramCommands));

        /// <summary>
        /// Built the same way as UndoTo: resource text, then the name "RedoTo", then the owner
        /// type. Like UndoTo it is exposed as a RoutedUICommand, so callers get Text and Name from
        /// it but none of the RibbonCommand members the neighbouring Undo and Redo offer.
        /// </summary>
        private static RoutedUICommand mRedoTo = new RoutedUICommand(Properties.Resources.DiagramCommands_RedoTo_Name, "RedoTo", typeof(DiagramCommands));

        #endregion

        #region DiagramCommand Instances

        /// <summary>
        /// The RibbonCommand arguments are positional, so the slot decides the meaning. Tracing
        /// this one: "CopyEntireDiagram" is the name, DiagramCommands the owner, the _Name resource
        /// the label, CopyImage32.png the large-image slot, CopyImage.png the small-image slot, and
        /// the _Description resource the description. Moving an argument by one slot would, for
        /// example, put the small icon where the large one belongs.
        /// </summary>
        private static readonly RibbonCommand mCopyEntireDiagram = new RibbonCommand(
            "CopyEntireDiagram",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_CopyEntireDiagram_Name, 
            CommandUtility.MakeResourcePath("/Images/Commands/CopyImage32.png"), 
            CommandUtility.MakeResourcePath("/Images/Commands/CopyImage.png"), 
            Properties.Resources.DiagramCommands_CopyEntireDiagram_Description);

        /// <summary>
        /// Uses the full six-argument form, like CopyEntireDiagram. Its two image paths differ only
        /// by the 32 suffix, and every command here that fills both image slots follows that
        /// pattern.
        /// </summary>
        private static readonly RibbonCommand mExportAllMockups = new RibbonCommand(
            "ExportAllMockups",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ExportAllMockups_Name, 
            CommandUtility.MakeResourcePath("/Images/Commands/ExportAllMockups32.png"), 
            CommandUtility.MakeResourcePath("/Images/Commands/ExportAllMockups.png"), 
            Properties.Resources.DiagramCommands_ExportAllMockups_Description);

        /// <summary>
        /// Six-argument form with both image sizes and a description. Its name string matches its
        /// field and property name, which is not true of every command in this class;
        /// ToggleDesaturated and SetPaperSize differ.
        /// </summary>
        private static readonly RibbonCommand mSendAsImage = new RibbonCommand(
            "SendAsImage",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SendAsImage_Name, 
            CommandUtility.MakeResourcePath("/Images/Commands/SendAsImage32.png"), 
            CommandUtility.MakeResourcePath("/Images/Commands/SendAsImage.png"), 
            Properties.Resources.DiagramCommands_SendAsImage_Description);

        /// <summary>
        /// Five arguments: the description slot is dropped entirely, so this command has a label
        /// and both icons but no description. The icons are the generic Preferences pair rather
        /// than files named after the command.
        /// </summary>
        private static readonly RibbonCommand mDiagramOptions = new RibbonCommand(
            "DiagramOptions",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_DiagramOptions_Name, 
            CommandUtility.MakeResourcePath("/Images/Commands/Preferences32.png"), 
            CommandUtility.MakeResourcePath("/Images/Commands/Preferences.png"));

        /// <summary>
        /// Also five arguments with no description. The icons are the Cancel pair, which no other
        /// command in this class uses.
        /// </summary>
        private static readonly RibbonCommand mCloseWithoutSave = new RibbonCommand(
            "CloseWithoutSave",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_CloseWithoutSave_Name, 
            CommandUtility.MakeResourcePath("/Images/Commands/Cancel32.png"), 
            CommandUtility.MakeResourcePath("/Images/Commands/Cancel.png"));

        /// <summary>
        /// The large path is Properties232.png, which is the base name Properties2 with the usual
        /// 32 suffix appended, matching the small Properties2.png. It is not a separate size. No
        /// description is given.
        /// </summary>
        private static readonly RibbonCommand mDiagramProperties = new RibbonCommand(
            "DiagramProperties",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_DiagramProperties_Name, 
            CommandUtility.MakeResourcePath("/Images/Commands/Properties232.png"), 
            CommandUtility.MakeResourcePath("/Images/Commands/Properties2.png"));

        /// <summary>
        /// The four z-order commands pass null in the large-image slot and fill only the small one.
        /// So they carry no large image, no description and no gesture, and any shortcut for them
        /// must be bound outside this class.
        /// </summary>
        private static readonly RibbonCommand mBringToFront = new RibbonCommand(
            "BringToFront",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_BringToFront_Name, 
            null, 
            CommandUtility.MakeResourcePath("/Images/Commands/BringToFront.png"));

        /// <summary>
        /// Same shape as BringToFront: label plus a small image named after the command.
        /// </summary>
        private static readonly RibbonCommand mBringForward = new RibbonCommand(
            "BringForward",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_BringForward_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/BringForward.png"));

        /// <summary>
        /// Small image only; the file name matches the command name.
        /// </summary>
        private static readonly RibbonCommand mSendToBack = new RibbonCommand(
            "SendToBack",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SendToBack_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SendToBack.png"));

        /// <summary>
        /// Small image only, completing the z-order group of four.
        /// </summary>
        private static readonly RibbonCommand mSendBackward = new RibbonCommand(
            "SendBackward",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SendBackward_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SendBackward.png"));

        /// <summary>
        /// AlignContent's icon is AlignTableCellCenterMiddle.png, whereas the six Align* commands
        /// after it each use an image file named exactly after the command.
        /// </summary>
        private static readonly RibbonCommand mAlignContent = new RibbonCommand(
            "AlignContent",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_AlignContent_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/AlignTableCellCenterMiddle.png"));

        /// <summary>
        /// The six edge and centre alignment commands share one shape: label, null large image, and
        /// a small image whose file name equals the command name. None has a description or
        /// gesture.
        /// </summary>
        private static readonly RibbonCommand mAlignLefts = new RibbonCommand(
            "AlignLefts",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_AlignLefts_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/AlignLefts.png"));

        /// <summary>
        /// Same pattern as AlignLefts.
        /// </summary>
        private static readonly RibbonCommand mAlignCenters = new RibbonCommand(
            "AlignCenters",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_AlignCenters_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/AlignCenters.png"));

        /// <summary>
        /// Same pattern as AlignLefts.
        /// </summary>
        private static readonly RibbonCommand mAlignRights = new RibbonCommand(
            "AlignRights",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_AlignRights_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/AlignRights.png"));

        /// <summary>
        /// Vertical counterpart of AlignLefts, built identically.
        /// </summary>
        private static readonly RibbonCommand mAlignTops = new RibbonCommand(
            "AlignTops",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_AlignTops_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/AlignTops.png"));

        /// <summary>
        /// Same pattern; the small image is AlignMiddles.png.
        /// </summary>
        private static readonly RibbonCommand mAlignMiddles = new RibbonCommand(
            "AlignMiddles",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_AlignMiddles_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/AlignMiddles.png"));

        /// <summary>
        /// Last of the six alignment commands.
        /// </summary>
        private static readonly RibbonCommand mAlignBottoms = new RibbonCommand(
            "AlignBottoms",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_AlignBottoms_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/AlignBottoms.png"));

        /// <summary>
        /// MakeSameWidth, MakeSameHeight and MakeSameSize use the same small-image-only form. No
        /// description or gesture is attached, so any shortcut for them has to come from a binding
        /// elsewhere.
        /// </summary>
        private static readonly RibbonCommand mMakeSameWidth = new RibbonCommand(
            "MakeSameWidth",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_MakeSameWidth_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/MakeSameWidth.png"));

        /// <summary>
        /// Same form as MakeSameWidth.
        /// </summary>
        private static readonly RibbonCommand mMakeSameHeight = new RibbonCommand(
            "MakeSameHeight",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_MakeSameHeight_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/MakeSameHeight.png"));

        /// <summary>
        /// Same form as MakeSameWidth.
        /// </summary>
        private static readonly RibbonCommand mMakeSameSize = new RibbonCommand(
            "MakeSameSize",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_MakeSameSize_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/MakeSameSize.png"));

        /// <summary>
        /// The distribute pair also has only a label and a small image named after the command.
        /// </summary>
        private static readonly RibbonCommand mDistributeHorizontally = new RibbonCommand(
            "DistributeHorizontally",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_DistributeHorizontally_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/DistributeHorizontally.png"));

        /// <summary>
        /// Vertical counterpart of DistributeHorizontally, built identically.
        /// </summary>
        private static readonly RibbonCommand mDistributeVertically = new RibbonCommand(
            "DistributeVertically",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_DistributeVertically_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/DistributeVertically.png"));

        /// <summary>
        /// Group uses the seventh slot, so the description slot has to be passed explicitly as
        /// null; otherwise the gesture collection would sit in the description position.
        /// CommandUtility.Gestures receives an array holding one KeyGesture, Ctrl+G. Group also has
        /// both image sizes.
        /// </summary>
        private static readonly RibbonCommand mGroup = new RibbonCommand(
            "Group",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_Group_Name,
            CommandUtility.MakeResourcePath("/Images/Commands/Group32.png"),
            CommandUtility.MakeResourcePath("/Images/Commands/Group.png"),
            null,
            CommandUtility.Gestures(new InputGesture[] { new KeyGesture(Key.G, ModifierKeys.Control) }));

        /// <summary>
        /// Ungroup's modifiers combine ModifierKeys.Control and ModifierKeys.Shift with a bitwise
        /// OR, giving Ctrl+Shift+G. It differs from Group's Ctrl+G only by Shift, so the two
        /// KeyGestures are distinct. As with Group, the null before the gesture fills the
        /// description slot.
        /// </summary>
        private static readonly RibbonCommand mUngroup = new RibbonCommand(
            "Ungroup",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_Ungroup_Name,
            CommandUtility.MakeResourcePath("/Images/Commands/Ungroup32.png"),
            CommandUtility.MakeResourcePath("/Images/Commands/Ungroup.png"),
            null,
            CommandUtility.Gestures(new InputGesture[] { new KeyGesture(Key.G, ModifierKeys.Control | ModifierKeys.Shift) }));

        /// <summary>
        /// The three Toggle* view commands are only a label and a small image. Nothing in their
        /// construction records an on or off state, so whether gridlines, snap-to-grid or snaplines
        /// are active is not held by these objects.
        /// </summary>
        private static readonly RibbonCommand mToggleGridlines = new RibbonCommand(
            "ToggleGridlines",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ToggleGridlines_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ToggleGridlines.png"));

        /// <summary>
        /// Same form as ToggleGridlines.
        /// </summary>
        private static readonly RibbonCommand mToggleSnapToGrid = new RibbonCommand(
            "ToggleSnapToGrid",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ToggleSnapToGrid_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ToggleSnapToGrid.png"));

        /// <summary>
        /// Same form as ToggleGridlines; note the lower-case l in "Snaplines" in the name, resource
        /// and file.
        /// </summary>
        private static readonly RibbonCommand mToggleSnaplines = new RibbonCommand(
            "ToggleSnaplines",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ToggleSnaplines_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ToggleSnaplines.png"));

        /// <summary>
        /// Font family and size pass null for both image slots and supply only a description, so
        /// they have text but no icon.
        /// </summary>
        private static readonly RibbonCommand mSetFontFamily = new RibbonCommand(
            "SetFontFamily",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetFontFamily_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetFontFamily_Description);

        /// <summary>
        /// Same form as SetFontFamily: no images, with a description.
        /// </summary>
        private static readonly RibbonCommand mSetFontSize = new RibbonCommand(
            "SetFontSize",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetFontSize_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetFontSize_Description);

        /// <summary>
        /// BrushCollectionCommand takes an eighth argument after the description, here a black
        /// SolidColorBrush. The static constructor later assigns CurrentBrush to another new black
        /// brush, and that assignment runs after this initializer. The brush object held in
        /// CurrentBrush after type initialization is therefore the one made there.
        /// </summary>
        private static readonly BrushCollectionCommand mSetCurrentTextColor = new BrushCollectionCommand(
            "SetCurrentTextColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetCurrentTextColor_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetCurrentTextColor.png"),
            null,
            new SolidColorBrush(Colors.Black));

        /// <summary>
        /// Has no images or description, and reuses the SetCurrentTextColor_Name label resource.
        /// Both commands show the same text, so editing that resource changes both.
        /// </summary>
        private static readonly RibbonCommand mSetSpecificTextColor = new RibbonCommand(
            "SetSpecificTextColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetCurrentTextColor_Name,
            null,
            null,
            null);

        /// <summary>
        /// ChooseTextColor.png is also the small image of ChooseFillColor, ChooseOutlineColor and
        /// ChooseSecondaryColor, so replacing that file changes all four commands.
        /// </summary>
        private static readonly RibbonCommand mChooseTextColor = new RibbonCommand(
            "ChooseTextColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ChooseTextColor_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ChooseTextColor.png"),
            null);

        /// <summary>
        /// Fill is the only colour command whose brush is white, both in this constructor argument
        /// and in the static constructor. Text, outline and the constructor argument of the
        /// secondary colour are black.
        /// </summary>
        private static readonly BrushCollectionCommand mSetCurrentFillColor = new BrushCollectionCommand(
            "SetCurrentFillColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetCurrentFillColor_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/BackgroundColor.png"),
            null,
            new SolidColorBrush(Colors.White));

        /// <summary>
        /// Shares the SetCurrentFillColor_Name label, mirroring how SetSpecificTextColor shares the
        /// text colour label.
        /// </summary>
        private static readonly RibbonCommand mSetSpecificFillColor = new RibbonCommand(
            "SetSpecificFillColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetCurrentFillColor_Name,
            null,
            null,
            null);

        /// <summary>
        /// The icon is the shared ChooseTextColor.png, not a fill-specific image.
        /// </summary>
        private static readonly RibbonCommand mChooseFillColor = new RibbonCommand(
            "ChooseFillColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ChooseFillColor_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ChooseTextColor.png"),
            null);

        /// <summary>
        /// Outline defaults to black, both in this constructor argument and in the static
        /// constructor. Its small image is OutlineColor.png rather than a file named after the
        /// command.
        /// </summary>
        private static readonly BrushCollectionCommand mSetCurrentOutlineColor = new BrushCollectionCommand(
            "SetCurrentOutlineColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetCurrentOutlineColor_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/OutlineColor.png"),
            null,
            new SolidColorBrush(Colors.Black));

        /// <summary>
        /// Reuses the SetCurrentOutlineColor_Name label, like the other SetSpecific* commands.
        /// </summary>
        private static readonly RibbonCommand mSetSpecificOutlineColor = new RibbonCommand(
            "SetSpecificOutlineColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetCurrentOutlineColor_Name,
            null,
            null,
            null);

        /// <summary>
        /// Again uses the shared ChooseTextColor.png as its icon.
        /// </summary>
        private static readonly RibbonCommand mChooseOutlineColor = new RibbonCommand(
            "ChooseOutlineColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ChooseOutlineColor_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ChooseTextColor.png"),
            null);

        /// <summary>
        /// SetShape's icon is ChangeShape.png, whose name differs from the command name. The
        /// description slot is an explicit null.
        /// </summary>
        private static readonly RibbonCommand mSetShape = new RibbonCommand(
            "SetShape",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetShape_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ChangeShape.png"),
            null);

        /// <summary>
        /// Line weight, style, arrowheads and curvature each pass a null large image, a small image
        /// named after the command, and a null description.
        /// </summary>
        private static readonly RibbonCommand mSetLineWeight = new RibbonCommand(
            "SetLineWeight",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetLineWeight_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetLineWeight.png"),
            null);

        /// <summary>
        /// Same form as SetLineWeight.
        /// </summary>
        private static readonly RibbonCommand mSetLineStyle = new RibbonCommand(
            "SetLineStyle",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetLineStyle_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetLineStyle.png"),
            null);

        /// <summary>
        /// The registered name is SetLineArrowheads, but its label comes from the
        /// SetLineArrows_Name resource, so a search for the command's text should cover both
        /// spellings.
        /// </summary>
        private static readonly RibbonCommand mSetLineArrowheads = new RibbonCommand(
            "SetLineArrowheads",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetLineArrows_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetLineArrowheads.png"),
            null);

        /// <summary>
        /// Same form as SetLineWeight; the last of the four line commands.
        /// </summary>
        private static readonly RibbonCommand mSetLineCurvature = new RibbonCommand(
            "SetLineCurvature",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetLineCurvature_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetLineCurvature.png"),
            null);

        /// <summary>
        /// SetImage is one of the few commands with both image sizes. SetImage32.png fills the
        /// large slot and SetImage.png the small one, and the description is null.
        /// </summary>
        private static readonly RibbonCommand mSetImage = new RibbonCommand(
            "SetImage",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetImage_Name,
            CommandUtility.MakeResourcePath("/Images/Commands/SetImage32.png"),
            CommandUtility.MakeResourcePath("/Images/Commands/SetImage.png"),
            null);

        /// <summary>
        /// Small image only, with a null description.
        /// </summary>
        private static readonly RibbonCommand mChooseImage = new RibbonCommand(
            "ChooseImage",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ChooseImage_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ChooseImage.png"),
            null);

        /// <summary>
        /// Three-argument form: name, owner and label only, so no image, description or gesture.
        /// SetOpacity, SetValue, Nudge and NudgeSize are built the same way.
        /// </summary>
        private static readonly RibbonCommand mSizeToImage = new RibbonCommand(
            "SizeToImage",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SizeToImage_Name);

        /// <summary>
        /// Three-argument form, like SizeToImage.
        /// </summary>
        private static readonly RibbonCommand mSetOpacity = new RibbonCommand(
            "SetOpacity",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetOpacity_Name);

        /// <summary>
        /// ToggleSelected and ToggleEnabled give a small image only and drop the description slot.
        /// </summary>
        private static readonly RibbonCommand mToggleSelected = new RibbonCommand(
            "ToggleSelected",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ToggleSelected_Name, 
            null, 
            CommandUtility.MakeResourcePath("/Images/Commands/ToggleSelected.png"));

        /// <summary>
        /// Same form as ToggleSelected.
        /// </summary>
        private static readonly RibbonCommand mToggleEnabled = new RibbonCommand(
            "ToggleEnabled",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ToggleEnabled_Name, 
            null, 
            CommandUtility.MakeResourcePath("/Images/Commands/ToggleEnabled.png"));

        /// <summary>
        /// The registered name is "ToggleDesaturated", while the field and the property say
        /// ToggleIsDesaturated. Code or markup that finds commands by their name string must use
        /// the shorter form, and its label and icon use the shorter form too.
        /// </summary>
        private static readonly RibbonCommand mToggleIsDesaturated = new RibbonCommand(
            "ToggleDesaturated",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ToggleDesaturated_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ToggleDesaturated.png"));

        /// <summary>
        /// The label resource is DiagramCommands_ResetToDefaultStyle, without the _Name suffix that
        /// almost every other label resource here carries.
        /// </summary>
        private static readonly RibbonCommand mResetToDefaultStyle = new RibbonCommand(
            "ResetToDefaultStyle",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ResetToDefaultStyle, 
            null, 
            CommandUtility.MakeResourcePath("/Images/Commands/ResetToDefaultStyle.png"));

        /// <summary>
        /// Small image only, named after the command.
        /// </summary>
        private static readonly RibbonCommand mSetImageSize = new RibbonCommand(
            "SetImageSize",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetImageSize_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetImageSize.png"));

        /// <summary>
        /// Small image only, named after the command.
        /// </summary>
        private static readonly RibbonCommand mSetImagePlacement = new RibbonCommand(
            "SetImagePlacement",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetImagePlacement_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetImagePlacement.png"));

        /// <summary>
        /// Small image only. Like the other Toggle* commands, no state is stored in the command
        /// object.
        /// </summary>
        private static readonly RibbonCommand mToggleAutoSize = new RibbonCommand(
            "ToggleAutoSize",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ToggleAutoSize_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ToggleAutoSize.png"));

        /// <summary>
        /// Three-argument form: a label with no image, description or gesture.
        /// </summary>
        private static readonly RibbonCommand mSetValue = new RibbonCommand(
            "SetValue",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetValue_Name);

        /// <summary>
        /// Exported width, height and percent have descriptions but no images. They sit beside the
        /// three SetExportedDimensionTo* commands below, which do have small images.
        /// </summary>
        private static readonly RibbonCommand mSetExportedImageWidth = new RibbonCommand(
            "SetExportedImageWidth",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetExportedImageWidth_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetExportedImageWidth_Description);

        /// <summary>
        /// Same form as SetExportedImageWidth.
        /// </summary>
        private static readonly RibbonCommand mSetExportedImageHeight = new RibbonCommand(
            "SetExportedImageHeight",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetExportedImageHeight_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetExportedImageHeight_Description);

        /// <summary>
        /// Same form as SetExportedImageWidth: null images, with a description.
        /// </summary>
        private static readonly RibbonCommand mSetExportedImageSizePercent = new RibbonCommand(
            "SetExportedImageSizePercent",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetExportedImageSizePercent_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetExportedImageSizePercent_Description);

        /// <summary>
        /// SetExportedDimensionToWidth, ToHeight and ToPercent each carry a small icon named after
        /// the command plus a description.
        /// </summary>
        private static readonly RibbonCommand mSetExportedDimensionToWidth = new RibbonCommand(
            "SetExportedDimensionToWidth",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetExportedDimensionToWidth_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetExportedDimensionToWidth.png"),
            Properties.Resources.DiagramCommands_SetExportedDimensionToWidth_Description);

        /// <summary>
        /// Same form as SetExportedDimensionToWidth.
        /// </summary>
        private static readonly RibbonCommand mSetExportedDimensionToHeight = new RibbonCommand(
            "SetExportedDimensionToHeight",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetExportedDimensionToHeight_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetExportedDimensionToHeight.png"),
            Properties.Resources.DiagramCommands_SetExportedDimensionToHeight_Description);

        /// <summary>
        /// The label resource ends in _Percent with no _Name suffix, and the description resource
        /// ends in _Percentage_Description. The two resource names do not share a stem, so both
        /// must be looked up separately.
        /// </summary>
        private static readonly RibbonCommand mSetExportedDimensionToPercent = new RibbonCommand(
            "SetExportedDimensionToPercent",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetExportedDimensionToPercent,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetExportedDimensionToPercent.png"),
            Properties.Resources.DiagramCommands_SetExportedDimensionToPercentage_Description);

        /// <summary>
        /// A twip is 1/1440 of an inch, so 1440 twips is one inch and 2880 is two. This pair and
        /// the height one are the only commands here whose names carry a unit; neither has images.
        /// </summary>
        private static readonly RibbonCommand mSetExportedImageWidthInTwips = new RibbonCommand(
            "SetExportedImageWidthInTwips",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetExportedImageWidthInTwips_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetExportedImageWidthInTwips_Description);

        /// <summary>
        /// Same form as SetExportedImageWidthInTwips.
        /// </summary>
        private static readonly RibbonCommand mSetExportedImageHeightInTwips = new RibbonCommand(
            "SetExportedImageHeightInTwips",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetExportedImageHeightInTwips_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetExportedImageHeightInTwips_Description);

        /// <summary>
        /// Has both a small icon and a description.
        /// </summary>
        private static readonly RibbonCommand mResetExportedImageSize = new RibbonCommand(
            "ResetExportedImageSize",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ResetExportedImageSize_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ResetExportedImageSize.png"),
            Properties.Resources.DiagramCommands_ResetExportedImageSize_Description);

        /// <summary>
        /// Nudge and NudgeSize carry no gestures, so this class binds no key, arrow keys included,
        /// to them.
        /// </summary>
        private static readonly RibbonCommand mNudge = new RibbonCommand(
            "Nudge",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_Nudge_Name);

        /// <summary>
        /// Three-argument form, like Nudge.
        /// </summary>
        private static readonly RibbonCommand mNudgeSize = new RibbonCommand(
            "NudgeSize",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_NudgeSize_Name);

        /// <summary>
        /// The constructor brush is black, but the static constructor then sets CurrentBrush from
        /// DiagramUIElement.DefaultSecondaryColor. The constructor argument and the value after
        /// initialization therefore need not match.
        /// </summary>
        private static readonly BrushCollectionCommand mSetCurrentSecondaryColor = new BrushCollectionCommand(
            "SetCurrentSecondaryColor", 
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetCurrentSecondaryColor_Name,
            null, 
            CommandUtility.MakeResourcePath("/Images/Commands/SecondaryColor.png"),
            null,
            new SolidColorBrush(Colors.Black));

        /// <summary>
        /// Reuses the SetCurrentSecondaryColor_Name label; no images or description.
        /// </summary>
        private static readonly RibbonCommand mSetSpecificSecondaryColor = new RibbonCommand(
            "SetSpecificSecondaryColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetCurrentSecondaryColor_Name,
            null,
            null,
            null);

        /// <summary>
        /// The label comes from ChooseHighlightColor_Name, not from a ChooseSecondaryColor
        /// resource. The icon is the shared ChooseTextColor.png.
        /// </summary>
        private static readonly RibbonCommand mChooseSecondaryColor = new RibbonCommand(
            "ChooseSecondaryColor",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ChooseHighlightColor_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ChooseTextColor.png"),
            null);

        /// <summary>
        /// The icon is ShapeFormatPainter.png; there is no description.
        /// </summary>
        private static readonly RibbonCommand mFormatPainter = new RibbonCommand(
            "FormatPainter",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_FormatPainter_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ShapeFormatPainter.png"),
            null);

        /// <summary>
        /// Has both a description and a small image.
        /// </summary>
        private static readonly RibbonCommand mClearFormatting = new RibbonCommand(
            "ClearFormatting",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_ClearFormatting_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/ClearFormatting.png"),
            Properties.Resources.DiagramCommands_ClearFormatting_Description);

        /// <summary>
        /// Small image only, with a null description.
        /// </summary>
        private static readonly RibbonCommand mSetImageFromClipboard = new RibbonCommand(
            "SetImageFromClipboard",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetImageFromClipboard_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/SetImageFromClipboard.png"),
            null);

        /// <summary>
        /// Has both image sizes, SaveImage32.png and SaveImage.png, whose base name is SaveImage
        /// rather than the command name, plus a description.
        /// </summary>
        private static readonly RibbonCommand mSaveImageAs = new RibbonCommand(
            "SaveImageAs",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SaveImageAs_Name,
            CommandUtility.MakeResourcePath("/Images/Commands/SaveImage32.png"),
            CommandUtility.MakeResourcePath("/Images/Commands/SaveImage.png"),
            Properties.Resources.DiagramCommands_SaveImageAs_Description);

        /// <summary>
        /// Small image and a description; no gesture is attached.
        /// </summary>
        private static readonly RibbonCommand mExit = new RibbonCommand(
            "Exit",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_Exit_Name,
            null,
            CommandUtility.MakeResourcePath("/Images/Commands/Exit.png"),
            Properties.Resources.DiagramCommands_Exit_Description);

        /// <summary>
        /// Undo passes null in the description slot so that the Ctrl+Z gesture arrives as the
        /// seventh argument. Ctrl+Z is also the default key of WPF's ApplicationCommands.Undo,
        /// which is a separate command object.
        /// </summary>
        private static readonly RibbonCommand mUndo = new RibbonCommand(
            "Undo",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_Undo_Name, 
            null, 
            CommandUtility.MakeResourcePath("/Images/Commands/Undo.png"), 
            null, 
            CommandUtility.Gestures(new InputGesture[] { new KeyGesture(Key.Z, ModifierKeys.Control) }));

        /// <summary>
        /// Built the same way as Undo, with Ctrl+Y. UndoTo and RedoTo at the top of the class are
        /// separate RoutedUICommands with no gesture.
        /// </summary>
        private static readonly RibbonCommand mRedo = new RibbonCommand(
            "Redo", 
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_Redo_Name, 
            null, 
            CommandUtility.MakeResourcePath("/Images/Commands/Redo.png"), 
            null, 
            CommandUtility.Gestures(new InputGesture[] { new KeyGesture(Key.Y, ModifierKeys.Control) }));

        /// <summary>
        /// The four page margin commands have no images and a description each.
        /// </summary>
        private static readonly RibbonCommand mSetPageMarginLeft = new RibbonCommand(
            "SetPageMarginLeft",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetPageMarginLeft_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetPageMarginLeft_Description);

        /// <summary>
        /// Same form as SetPageMarginLeft.
        /// </summary>
        private static readonly RibbonCommand mSetPageMarginRight = new RibbonCommand(
            "SetPageMarginRight",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetPageMarginRight_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetPageMarginRight_Description);

        /// <summary>
        /// Same form as SetPageMarginLeft.
        /// </summary>
        private static readonly RibbonCommand mSetPageMarginTop = new RibbonCommand(
            "SetPageMarginTop",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetPageMarginTop_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetPageMarginTop_Description);

        /// <summary>
        /// Same form as SetPageMarginLeft; the last margin command.
        /// </summary>
        private static readonly RibbonCommand mSetPageMarginBottom = new RibbonCommand(
            "SetPageMarginBottom",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetPageMarginBottom_Name,
            null,
            null,
            Properties.Resources.DiagramCommands_SetPageMarginBottom_Description);

        /// <summary>
        /// The orientation commands fill only the large-image slot and pass null for the small one,
        /// the reverse of most commands here. No description is given.
        /// </summary>
        private static readonly RibbonCommand mSetPageOrientationPortrait = new RibbonCommand(
            "SetPageOrientationPortrait",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetPageOrientationPortrait_Name,
            CommandUtility.MakeResourcePath("/Images/Commands/SetOrientationPortrait32.png"),
            null);

        /// <summary>
        /// Same form as SetPageOrientationPortrait, with the landscape large image.
        /// </summary>
        private static readonly RibbonCommand mSetPageOrientationLandscape = new RibbonCommand(
            "SetPageOrientationLandscape",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetPageOrientationLandscape_Name,
            CommandUtility.MakeResourcePath("/Images/Commands/SetOrientationLandscape32.png"),
            null);

        /// <summary>
        /// The field is mSetPagePaperSize, the registered name is "SetPaperSize", and the exposing
        /// property is SetPaperSize. There are no images.
        /// </summary>
        private static readonly RibbonCommand mSetPagePaperSize = new RibbonCommand(
            "SetPaperSize",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetPaperSize_Name,
            null,
            null);

        /// <summary>
        /// Reuses the SetPaperSize_Name label resource, so this command and SetPaperSize show the
        /// same text. It has no images.
        /// </summary>
        private static readonly RibbonCommand mShowPaperSizeDialog = new RibbonCommand(
            "ShowPaperSizeDialog",
            typeof(DiagramCommands),
            Properties.Resources.DiagramCommands_SetPaperSize_Name,
            null,
            null);

        /// <summary>
        /// A bare RoutedCommand with a name and owner only, so unlike every other command here it
        /// has no text, image or gesture.
        /// </summary>
        private static readonly RoutedCommand mActivateSpecialContext = new RoutedCommand("ActivateSpecialContext", typeof(DiagramCommands));

        /// <summary>
        /// Because an explicit static constructor is declared, static initialization runs when any
        /// member is first accessed. C# runs every field initializer above, in text order, before
        /// this body, so the properties read here already return constructed commands.
        /// </summary>
        static DiagramCommands()
        {
            // Assigns a new black brush, a separate instance from the one passed to the field's
            // constructor.
            SetCurrentTextColor.CurrentBrush = new SolidColorBrush(Colors.Black);
            // Fill starts as white.
            SetCurrentFillColor.CurrentBrush = new SolidColorBrush(Colors.White);
            // Outline starts as black.
            SetCurrentOutlineColor.CurrentBrush = new SolidColorBrush(Colors.Black);
            // Reading DiagramUIElement.DefaultSecondaryColor means the first use of
            // DiagramCommands also touches that type. This assignment comes after the black brush
            // given to the field's constructor.
            SetCurrentSecondaryColor.CurrentBrush = new SolidColorBrush(DiagramUIElement.DefaultSecondaryColor);
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand CopyEntireDiagram
        {
            // Each property returns the field created during type initialization. The same object
            // comes back on every call, so handlers, bindings and ribbon controls all refer to one
            // shared command instance.
            get { return mCopyEntireDiagram; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ExportAllMockups
        {
            get { return mExportAllMockups; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SendAsImage
        {
            get { return mSendAsImage; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand DiagramOptions
        {
            get { return mDiagramOptions; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand CloseWithoutSave
        {
            get { return mCloseWithoutSave; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand DiagramProperties
        {
            get { return mDiagramProperties; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand BringToFront
        {
            // Returns the BringToFront command, which has a small image only.
            get { return mBringToFront; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand BringForward
        {
            get { return mBringForward; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SendToBack
        {
            get { return mSendToBack; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SendBackward
        {
            get { return mSendBackward; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand AlignContent
        {
            get { return mAlignContent; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand AlignLefts
        {
            get { return mAlignLefts; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand AlignCenters
        {
            get { return mAlignCenters; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand AlignRights
        {
            get { return mAlignRights; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand AlignTops
        {
            get { return mAlignTops; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand AlignMiddles
        {
            get { return mAlignMiddles; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand AlignBottoms
        {
            get { return mAlignBottoms; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand MakeSameWidth
        {
            get { return mMakeSameWidth; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand MakeSameHeight
        {
            get { return mMakeSameHeight; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand MakeSameSize
        {
            get { return mMakeSameSize; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand DistributeHorizontally
        {
            get { return mDistributeHorizontally; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand DistributeVertically
        {
            get { return mDistributeVertically; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand Group
        {
            // Returns the command that carries the Ctrl+G gesture.
            get { return mGroup; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand Ungroup
        {
            // Returns the command that carries the Ctrl+Shift+G gesture.
            get { return mUngroup; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ToggleGridlines
        {
            get { return mToggleGridlines; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ToggleSnapToGrid
        {
            get { return mToggleSnapToGrid; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ToggleSnaplines
        {
            get { return mToggleSnaplines; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetFontFamily
        {
            get { return mSetFontFamily; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetFontSize
        {
            get { return mSetFontSize; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static BrushCollectionCommand SetCurrentTextColor
        {
            // Typed as BrushCollectionCommand rather than RibbonCommand, so callers can reach
            // CurrentBrush, which the static constructor set to black.
            get { return mSetCurrentTextColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetSpecificTextColor
        {
            get { return mSetSpecificTextColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ChooseTextColor
        {
            get { return mChooseTextColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static BrushCollectionCommand SetCurrentFillColor
        {
            // Also typed as BrushCollectionCommand; its CurrentBrush starts white.
            get { return mSetCurrentFillColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetSpecificFillColor
        {
            get { return mSetSpecificFillColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ChooseFillColor
        {
            get { return mChooseFillColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static BrushCollectionCommand SetCurrentOutlineColor
        {
            // Typed as BrushCollectionCommand; its CurrentBrush starts black.
            get { return mSetCurrentOutlineColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetSpecificOutlineColor
        {
            get { return mSetSpecificOutlineColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ChooseOutlineColor
        {
            get { return mChooseOutlineColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetShape
        {
            get { return mSetShape; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetLineWeight
        {
            get { return mSetLineWeight; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetLineStyle
        {
            get { return mSetLineStyle; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetLineArrowheads
        {
            get { return mSetLineArrowheads; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetLineCurvature
        {
            get { return mSetLineCurvature; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetImage
        {
            get { return mSetImage; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ChooseImage
        {
            get { return mChooseImage; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SizeToImage
        {
            get { return mSizeToImage; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetOpacity
        {
            get { return mSetOpacity; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ToggleSelected
        {
            get { return mToggleSelected; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ToggleEnabled
        {
            get { return mToggleEnabled; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ToggleIsDesaturated
        {
            // Returns the command whose registered name is "ToggleDesaturated", despite the
            // property's name.
            get { return mToggleIsDesaturated; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ResetToDefaultStyle
        {
            get { return mResetToDefaultStyle; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetImageSize
        {
            get { return mSetImageSize; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetImagePlacement
        {
            get { return mSetImagePlacement; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ToggleAutoSize
        {
            get { return mToggleAutoSize; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetValue
        {
            get { return mSetValue; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetExportedImageWidth
        {
            get { return mSetExportedImageWidth; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetExportedImageHeight
        {
            get { return mSetExportedImageHeight; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetExportedImageSizePercent
        {
            get { return mSetExportedImageSizePercent; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetExportedDimensionToWidth
        {
            get { return mSetExportedDimensionToWidth; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetExportedDimensionToHeight
        {
            get { return mSetExportedDimensionToHeight; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetExportedDimensionToPercent
        {
            get { return mSetExportedDimensionToPercent; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetExportedImageWidthInTwips
        {
            get { return mSetExportedImageWidthInTwips; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetExportedImageHeightInTwips
        {
            get { return mSetExportedImageHeightInTwips; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ResetExportedImageSize
        {
            get { return mResetExportedImageSize; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand Nudge
        {
            get { return mNudge; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand NudgeSize
        {
            get { return mNudgeSize; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static BrushCollectionCommand SetCurrentSecondaryColor
        {
            // Typed as BrushCollectionCommand; its CurrentBrush starts from
            // DiagramUIElement.DefaultSecondaryColor.
            get { return mSetCurrentSecondaryColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetSpecificSecondaryColor
        {
            get { return mSetSpecificSecondaryColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ChooseSecondaryColor
        {
            get { return mChooseSecondaryColor; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand FormatPainter
        {
            get { return mFormatPainter; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ClearFormatting
        {
            get { return mClearFormatting; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetImageFromClipboard
        {
            get { return mSetImageFromClipboard; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SaveImageAs
        {
            get { return mSaveImageAs; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand Exit
        {
            get { return mExit; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand Undo
        {
            // Returns the command that carries the Ctrl+Z gesture.
            get { return mUndo; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand Redo
        {
            // Returns the command that carries the Ctrl+Y gesture.
            get { return mRedo; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RoutedUICommand UndoTo
        {
            // Typed as RoutedUICommand, unlike the neighbouring Undo and Redo, so it offers Text
            // and Name but none of the RibbonCommand members.
            get { return mUndoTo; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RoutedUICommand RedoTo
        {
            // Also typed as RoutedUICommand, with the "RedoTo" name and its resource text.
            get { return mRedoTo; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetPageMarginLeft
        {
            get { return mSetPageMarginLeft; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetPageMarginRight
        {
            get { return mSetPageMarginRight; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetPageMarginTop
        {
            get { return mSetPageMarginTop; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetPageMarginBottom
        {
            get { return mSetPageMarginBottom; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetPageOrientationPortrait
        {
            get { return mSetPageOrientationPortrait; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetPageOrientationLandscape
        {
            get { return mSetPageOrientationLandscape; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand SetPaperSize
        {
            // The property SetPaperSize reads the field mSetPagePaperSize.
            get { return mSetPagePaperSize; }
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public static RibbonCommand ShowPaperSizeDialog
        {
            // Returns a different command object from SetPaperSize, even though the two share a
            // label.
            get { return mShowPaperSizeDialog; }
        }

        /// <summary>
        /// Gets the command that is used to show the parameter in the special context.
        /// </summary>
        static public RoutedCommand ActivateSpecialContext
        {
            // Typed as RoutedCommand, which has no Text property, so any control that shows a
            // command's text has nothing to display for this one.
            get { return mActivateSpecialContext; }
        }

        #endregion
    }
}
