/*
 * Declares, as embedded interop types, the part of the Office command-bar and ribbon object model
 * that the code reaches: bars hold controls, a pop-up holds its own controls, and buttons and
 * combo boxes add a Click or Change event. Each interface carries its type-library GUID and
 * TypeIdentifier, so the runtime treats it as the same type as any other declaration with that
 * GUID. Every member but the two events carries the DISPID of its type-library member. The
 * collections' default members take a VARIANT index, so one indexer takes either a number or a
 * name.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// The command bars of the VBE or of Excel, numbered from 1; Item also takes a bar's name.
    /// </summary>
    [ComImport]
    [Guid("000C0302-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CommandBars : IEnumerable
    {
        /// <summary>
        /// DISPID 0 is the default member, and the Struct marshalling sends Index as a VARIANT, so
        /// a number and a bar's name both pass through unchanged.
        /// </summary>
        [DispId(0)]
        CommandBar this[[In][MarshalAs(UnmanagedType.Struct)] object Index] { get; }

        [DispId(2)]
        int Count { get; }

        /// <summary>
        /// Arguments left out in C# are sent as missing optional arguments, so the host falls back
        /// to its own defaults for the name, position and the rest.
        /// </summary>
        [DispId(1610809346)]
        CommandBar Add([In, Optional] object Name, [In, Optional] object Position,
            [In, Optional] object MenuBar, [In, Optional] object Temporary);

        /// <summary>
        /// The label of a built-in ribbon control; Excel's "MacroRecord" label changes while
        /// it records.
        /// </summary>
        [DispId(1610809369)]
        string GetLabelMso([In] string idMso);

        /// <summary>
        /// Runs a built-in ribbon control by its idMso, the same identifier GetLabelMso takes.
        /// </summary>
        [DispId(1610809372)]
        void ExecuteMso([In] string idMso);
    }

    /// <summary>
    /// A single bar: its place and docking, its visibility, its controls and a search over them.
    /// </summary>
    [ComImport]
    [Guid("000C0304-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CommandBar
    {
        [DispId(1610874884)]
        CommandBarControls Controls { get; }

        [DispId(1610874887)]
        void Delete();

        [DispId(1610874891)]
        int Left { get; set; }

        [DispId(1610874893)]
        string Name { get; set; }

        /// <summary>
        /// A bar at msoBarFloating (4) is not docked on any edge; msoBarPopup (5) is a bar shown as
        /// a menu.
        /// </summary>
        [DispId(1610874900)]
        MsoBarPosition Position { get; set; }

        [DispId(1610874902)]
        int RowIndex { get; set; }

        [DispId(1610874906)]
        int Top { get; set; }

        [DispId(1610874910)]
        bool Visible { get; set; }

        [DispId(1610874915)]
        int Id { get; }

        /// <summary>
        /// Finds a control on this bar, or with Recursive on its pop-ups too; null when none fits.
        /// </summary>
        [DispId(1610874888)]
        CommandBarControl FindControl([In, Optional] object Type, [In, Optional] object Id,
            [In, Optional] object Tag, [In, Optional] object Visible, [In, Optional] object Recursive);
    }

    /// <summary>
    /// The controls of a bar or pop-up, numbered from 1; Item also takes a control's caption.
    /// </summary>
    [ComImport]
    [Guid("000C0306-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CommandBarControls : IEnumerable
    {
        /// <summary>
        /// Like the bars' indexer, the VARIANT index lets a caption through as well as a number.
        /// </summary>
        [DispId(0)]
        CommandBarControl this[[In][MarshalAs(UnmanagedType.Struct)] object Index] { get; }

        /// <summary>
        /// Type takes an MsoControlType value, so msoControlPopup (10) adds a pop-up that has
        /// controls of its own.
        /// </summary>
        [DispId(1610809344)]
        CommandBarControl Add([In, Optional] object Type, [In, Optional] object Id,
            [In, Optional] object Parameter, [In, Optional] object Before, [In, Optional] object Temporary);

        [DispId(1610809345)]
        int Count { get; }
    }

    /// <summary>
    /// The members every kind of control shares; CommandBarButton, CommandBarComboBox and
    /// CommandBarPopup extend it, so a control reached through a bar can be tested against its
    /// kind.
    /// </summary>
    [ComImport]
    [Guid("000C0308-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CommandBarControl
    {
        [DispId(1610874882)]
        bool BeginGroup { get; set; }

        [DispId(1610874886)]
        string Caption { get; set; }

        [DispId(1610874891)]
        void Delete([In, Optional] object Temporary);

        [DispId(1610874895)]
        bool Enabled { get; set; }

        [DispId(1610874912)]
        string Parameter { get; set; }

        /// <summary>
        /// A free string kept on the control, and one of the keys FindControl can search by.
        /// </summary>
        [DispId(1610874919)]
        string Tag { get; set; }

        [DispId(1610874921)]
        string TooltipText { get; set; }

        [DispId(1610874925)]
        bool Visible { get; set; }
    }

    /// <summary>
    /// CancelDefault is passed by reference, so a value the handler sets is seen by the code that
    /// raised the event.
    /// </summary>
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>
    /// Adds a display style and the Click event to the shared control members.
    /// </summary>
    [ComImport]
    [Guid("000C030E-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CommandBarButton : CommandBarControl
    {
        [DispId(1610940428)]
        MsoButtonStyle Style { get; set; }

        /// <summary>
        /// Declared without a DISPID; the handler receives the button that was clicked.
        /// </summary>
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    /// <summary>
    /// Only the combo box is passed; its new choice is read from its ListIndex or Text.
    /// </summary>
    public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);

    [ComImport]
    [Guid("000C030C-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CommandBarComboBox : CommandBarControl
    {
        [DispId(1610940416)]
        void AddItem([In] string Text, [In, Optional] object Index);

        /// <summary>
        /// The chosen item, numbered from 1; 0 when nothing is chosen.
        /// </summary>
        [DispId(1610940426)]
        int ListIndex { get; set; }

        [DispId(1610940434)]
        MsoComboStyle Style { get; set; }

        [DispId(1610940436)]
        string Text { get; set; }

        event _CommandBarComboBoxEvents_ChangeEventHandler Change;
    }

    /// <summary>
    /// A control whose own Controls collection lets menus nest, so a path of captions can lead
    /// through several pop-ups.
    /// </summary>
    [ComImport]
    [Guid("000C030A-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface CommandBarPopup : CommandBarControl
    {
        [DispId(1610940418)]
        CommandBarControls Controls { get; }
    }

    /// <summary>
    /// Three of the control kinds; the values must match the type library's, since the enum is tied
    /// to it by the TypeIdentifier scope and name.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoControlType")]
    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlComboBox = 4,
        msoControlPopup = 10
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoBarPosition")]
    public enum MsoBarPosition
    {
        msoBarLeft = 0,
        msoBarTop = 1,
        msoBarRight = 2,
        msoBarBottom = 3,
        msoBarFloating = 4,
        msoBarPopup = 5
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoButtonStyle")]
    public enum MsoButtonStyle
    {
        msoButtonAutomatic = 0,
        msoButtonIcon = 1,
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoComboStyle")]
    public enum MsoComboStyle
    {
        msoComboNormal = 0,
        msoComboLabel = 1
    }

    /// <summary>
    /// A COM add-in that customises the ribbon hands the host its XML here.
    /// </summary>
    [ComImport]
    [Guid("000C0396-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// Called with the ID of the ribbon being loaded; the returned string is the add-in's
        /// custom UI.
        /// </summary>
        [DispId(1)]
        string GetCustomUI([In] string RibbonID);
    }

    /// <summary>
    /// The object an add-in keeps so it can have its ribbon controls refreshed later.
    /// </summary>
    [ComImport]
    [Guid("000C03A7-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface IRibbonUI
    {
        /// <summary>
        /// Makes the host ask the add-in's callbacks again.
        /// </summary>
        [DispId(1)]
        void Invalidate();
    }

    /// <summary>
    /// Handed to ribbon callbacks; Id is the id given in the custom UI, which lets one callback
    /// serve several controls.
    /// </summary>
    [ComImport]
    [Guid("000C0395-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public interface IRibbonControl
    {
        [DispId(1)]
        string Id { get; }
    }
}
