using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Utility;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace VBETools
{

    [Guid("D307234E-B025-4BB4-8636-896921AC13EE")]
    [ProgId("VBETools.PerfTestResultWindow")]
    [Description("Dockable VBE window to show Performance Tester results")]
    [ComVisible(true)]
    public class PerfTestResultWindow : UserControl
    {
        #region static function declarations

        [DllImport("User32", EntryPoint = "GetParent", SetLastError = true)]
        static extern IntPtr GetParent(IntPtr hwnd);

        [DllImport("User32", EntryPoint = "GetClientRect", SetLastError = true)]
        static extern int GetClientRect(IntPtr hwnd, out RECT lpRect);

        /// <summary>
        /// Sequential layout keeps the field order of the Win32 RECT that GetClientRect fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            internal int Left;
            internal int Top;
            internal int Right;
            internal int Bottom;
        }

        #endregion

        // convenience variables
        private IntPtr _parentHandle;

        // custom event handling for parent window
        private SubClassingWindow _subClassingWindow;

        // designer variables
        private IContainer components;
        private DataGridView dataGrid;

        // constructors
        public PerfTestResultWindow()
        {
            InitializeComponent();

            // Only the columns added below are shown, not one per property of the bound items.
            dataGrid.AutoGenerateColumns = false;
            dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;

            dataGrid.Columns.Clear();

            // Column order matters: ShowResults and CheckColumnSizes find columns by index.
            AddGridColumn(dataGrid, "Seq", "Sequence", "N0",
                DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter);
            AddGridColumn(dataGrid, "Procedure Id", "ProcId", "",
                DataGridViewContentAlignment.MiddleLeft, DataGridViewContentAlignment.MiddleLeft);
            AddGridColumn(dataGrid, "Count", "Count", "N0",
                DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter);
            AddGridColumn(dataGrid, "Total", "TotalDT", "HH:mm:ss.fff",
                DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter);
            AddGridColumn(dataGrid, "Average", "AvgDT", "HH:mm:ss.fff",
                DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter);
            AddGridColumn(dataGrid, "Maximum", "MaxDT", "HH:mm:ss.fff",
                DataGridViewContentAlignment.MiddleCenter, DataGridViewContentAlignment.MiddleCenter);
        }

        private void AddGridColumn(DataGridView grid, string title, string dataField, string format,
            DataGridViewContentAlignment alignHeader, DataGridViewContentAlignment alignData)
        {
            DataGridViewColumn col = new DataGridViewTextBoxColumn
            {
                Name = title, DataPropertyName = dataField, Width = 100, SortMode = DataGridViewColumnSortMode.Automatic
            };
            col.DefaultCellStyle.Format = format;
            col.DefaultCellStyle.Alignment = alignData;
            col.HeaderCell.Style.Alignment = alignHeader;
            grid.Columns.Add(col);
        }
        
        public void Init()
        {
            // The host window is subclassed only once; later calls only re-dock and resize.
            if (_subClassingWindow == null)
            {
                // Reading Handle creates the control's window if needed; the panel must already be
                // placed in its host, or the parent handle is not the host window.
                _parentHandle = GetParent(Handle);
                _subClassingWindow = new SubClassingWindow(_parentHandle, new CallBackProc(AdjustSize));
            }

            Dock = DockStyle.Fill;
            AdjustSize();
        }

        internal delegate void CallBackProc();

        /// <summary>
        /// Shows performance test results in the grid.
        /// </summary>
        /// <param name="results">The results of a performance test run.</param>
        internal void ShowResults(List<PerfTestResult> results)
        {
            // Only TotalMilliseconds is checked, so one format fits all three duration columns.
            var over1hourTotal = false;
            var over1minItem = false;

            foreach (var item in results)
            {
                if (item.TotalMilliseconds > 60000)
                {
                    over1minItem = true;
                }

                // Any item over an hour is also over a minute, so both flags are already set here
                // and the loop can stop.
                if (item.TotalMilliseconds > 1000 * 60 * 60)
                {
                    over1hourTotal = true;
                    break;
                }
            }
            
            // Indices 3 to 5 are Total, Average and Maximum, so this depends on the column order
            // set in the constructor. The pieces join as "s.fff", "mm:ss.fff" or "HH:mm:ss.fff";
            // "mm:s" plus "s.fff" forms the "ss". An empty list leaves "s.fff".
            for (var i=3; i<=5; i++)
            {
                dataGrid.Columns[i].DefaultCellStyle.Format =
                    (over1hourTotal ? "HH:" : "") + 
                    (over1minItem ? "mm:s" : "") + 
                    "s.fff";
            }

            dataGrid.DataSource = new SortableBindingList<PerfTestResult>(results);
        }

        /// <summary>
        /// Columns are re-fitted after every new data source, once the rows exist.
        /// </summary>
        private void dataGrid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            CheckColumnSizes();
        }

        /// <summary>
        /// Limit the maximum width for all but the first two columns.
        /// </summary>
        private void CheckColumnSizes()
        {
            // With no rows, column widths and the sizing mode stay as they were.
            if (dataGrid.RowCount == 0) return;
            
            // Widths are set while auto sizing is off; under Fill mode the assignments would be
            // redistributed.
            dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;

            // find widest cell and adjusted column sizes
            var maxSize = 0;
            // the first two columns are left-justified strings
            for (var column = 2; column < dataGrid.Columns.Count; column++)
            {
                // Columns 2 and up share the widest preferred width among them, so the numeric
                // columns are equal in width.
                var colPref =
                    dataGrid.Columns[column].GetPreferredWidth(
                        DataGridViewAutoSizeColumnMode.AllCells, true);
                if (colPref > maxSize)
                    maxSize = colPref;
            }
            for (var column = 0; column < dataGrid.Columns.Count; column++)
            {
                if (column <= 1)
                    dataGrid.Columns[column].Width =
                        dataGrid.Columns[column].GetPreferredWidth(
                            DataGridViewAutoSizeColumnMode.AllCells, true);
                else
                    dataGrid.Columns[column].Width = maxSize;

                // Under Fill, columns share space by FillWeight, so a weight equal to the measured
                // width keeps these proportions as the panel grows or shrinks.
                dataGrid.Columns[column].FillWeight = dataGrid.Columns[column].Width;
            }

            dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }

        /// <summary>
        /// Resize the result window to fit the client
        /// </summary>
        private void AdjustSize()
        {
            // GetClientRect returns nonzero on success; on failure the size stays unchanged.
            if (GetClientRect(_parentHandle, out var windowRect) != 0)
            {
                Size = new System.Drawing.Size(
                    windowRect.Right - windowRect.Left,
                    windowRect.Bottom - windowRect.Top
                    );
                // The grid fills the panel, so columns are re-fitted to the new width.
                CheckColumnSizes();
            }
        }

        #region designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing && _subClassingWindow != null)
            {
                _subClassingWindow.ReleaseHandle();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            dataGrid = new DataGridView();
            ((ISupportInitialize)dataGrid).BeginInit();
            SuspendLayout();

            // dataGrid
            dataGrid.AllowUserToAddRows = false;
            dataGrid.AllowUserToDeleteRows = false;
            dataGrid.AllowUserToOrderColumns = true;
            dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGrid.Dock = DockStyle.Fill;
            dataGrid.Location = new System.Drawing.Point(0, 0);
            dataGrid.Name = "dataGrid";
            dataGrid.RowHeadersWidth = 13;
            dataGrid.ShowEditingIcon = false;
            dataGrid.Size = new System.Drawing.Size(240, 150);
            dataGrid.TabIndex = 0;
            dataGrid.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(dataGrid_DataBindingComplete);

            // PerfTestResultWindow
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(dataGrid);
            Name = "PerfTestResultWindow";
            Size = new System.Drawing.Size(240, 150);
            ((ISupportInitialize)dataGrid).EndInit();
            ResumeLayout(false);
        }

        #endregion

        #region subclassing
        // custom event redirects for WM_SIZE event
        private class SubClassingWindow : NativeWindow
        {
            private readonly CallBackProc callback;

            public SubClassingWindow(IntPtr handle, CallBackProc callback)
            {
                AssignHandle(handle);
                this.callback = callback;
            }

            protected override void WndProc(ref Message m)
            {
                // WM_SIZE on the host resizes the panel before the host handles the message.
                switch (m.Msg)
                {
                    // WM_SIZE event to which the window cascades changes;
                    // place the userform in the right spot, embiggen if
                    // there's a host window
                    case 0x0005:
                        callback();
                        break;
                }

                // let the parent window do what it needs with events
                base.WndProc(ref m);
            }

            /// <summary>
            /// Releasing the handle in the finalizer removes this window procedure from the host.
            /// </summary>
            ~SubClassingWindow()
            {
                ReleaseHandle();
            }
        }

        #endregion

    }

    #region PropertyComparer
    /// <summary>
    /// Comparer class which enables sorting display for BindingList controls.
    /// Uses Reflection to find the desired property to sort, as well as direction.
    /// </summary>
    /// <typeparam name="T">The item in the binding list to be sorted</typeparam>
    [ComVisible(false)]
    public class PropertyComparer<T> : IComparer<T>
    {
        /// <summary>
        /// Comparer object used for the comparison
        /// </summary>
        private readonly System.Collections.IComparer comparer;

        /// <summary>
        /// The property descriptor we are using for sorting
        /// </summary>
        private PropertyDescriptor propertyDescriptor;

        /// <summary>
        /// 1 is default order, -1 will reverse the comparison logic
        /// </summary>
        private int reverse;

        /// <summary>
        /// Constructor, using a PropertyDescriptor object and ListSortDirection to sort
        /// </summary>
        /// <param name="property">Used for sorting using a PropertyDescriptor object</param>
        /// <param name="direction">Used for defining the sorting order</param>
        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            propertyDescriptor = property;
            // The property type is known only at runtime, so Comparer<T>.Default is fetched
            // through reflection for that type.
            var comparerForPropertyType = typeof(Comparer<>).MakeGenericType(property.PropertyType);
            comparer = (System.Collections.IComparer)comparerForPropertyType
                .InvokeMember("Default", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.Public, null, null, null);
            SetListSortDirection(direction);
        }

        /// <summary>
        /// Interface method which compares two objects.
        /// Returns a -1, 0, or 1 depending on sort order and item results. 
        /// </summary>
        /// <param name="x">Item to compare</param>
        /// <param name="y">Item to compare</param>
        /// <returns></returns>
        public int Compare(T x, T y)
        {
            // Multiplying by -1 reverses the order for a descending sort.
            return reverse * comparer.Compare(propertyDescriptor.GetValue(x), propertyDescriptor.GetValue(y));
        }

        /// <summary>
        /// Method to set a property descriptor for sorting.
        /// </summary>
        /// <param name="descriptor">Defines a property to be used for comparison. </param>
        private void SetPropertyDescriptor(PropertyDescriptor descriptor)
        {
            propertyDescriptor = descriptor;
        }

        /// <summary>
        /// Method to set a ListSortDirection for an order of sort for the list.
        /// </summary>
        /// <param name="direction">Defines an order of the sort for the list.</param>
        private void SetListSortDirection(ListSortDirection direction)
        {
            reverse = direction == ListSortDirection.Ascending ? 1 : -1;
        }

        /// <summary>
        /// Method used to get a property descriptor, and set a sorted order of the list.
        /// Uses SetPropertyDescriptor and SetListSortDirection to perform work.
        /// </summary>
        /// <param name="descriptor">Used to get the property descriptor.</param>
        /// <param name="direction">Used to get the sort direction.</param>
        public void SetPropertyAndDirection(PropertyDescriptor descriptor, ListSortDirection direction)
        {
            SetPropertyDescriptor(descriptor);
            SetListSortDirection(direction);
        }
    }
    #endregion
}
