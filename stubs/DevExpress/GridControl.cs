// Stands in for DevExpress.XtraGrid.GridControl as ResultsPanel uses it: a control that binds a
// DataTable or a list (DataSource, DataSourceChanged, RefreshDataSource), shows it through its
// main GridView in a WinForms DataGridView, and keeps the editor settings its columns use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    /// <summary>The navigator bar of a grid control; it is never shown here.</summary>
    public class ControlNavigator
    {
        public string Name { get; set; }
    }

    public class GridControl : Control, ISupportInitialize
    {
        object dataSource;
        GridView mainView;

        public GridControl()
        {
            this.Grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                EditMode = DataGridViewEditMode.EditProgrammatically,
                BackgroundColor = SystemColors.Window,
                ShowCellToolTips = false
            };
            this.Controls.Add(this.Grid);
            this.RepositoryItems = new RepositoryItemCollection();
            this.ViewCollection = new List<BaseView>();
            this.LookAndFeel = new UserLookAndFeel();
            this.EmbeddedNavigator = new ControlNavigator();
        }

        /// <summary>Raised when DataSource is given another value.</summary>
        public event EventHandler DataSourceChanged;

        internal DataGridView Grid { get; private set; }
        public RepositoryItemCollection RepositoryItems { get; private set; }
        public List<BaseView> ViewCollection { get; private set; }
        public UserLookAndFeel LookAndFeel { get; private set; }
        public ControlNavigator EmbeddedNavigator { get; private set; }

        public BaseView MainView
        {
            get { return this.mainView; }
            set
            {
                if (value == this.mainView) return;
                this.mainView = value as GridView;
                if (this.mainView != null) this.mainView.GridControl = this;
            }
        }

        /// <summary>A DataTable or list whose rows the main view shows. Binding a source raises
        /// DataSourceChanged, then the view's RowCountChanged.</summary>
        public object DataSource
        {
            get { return this.dataSource; }
            set
            {
                if (value == this.dataSource) return;
                this.dataSource = value;
                if (this.mainView != null) this.mainView.Bind(value);
                if (this.DataSourceChanged != null) this.DataSourceChanged(this, EventArgs.Empty);
                if (this.mainView != null && value != null) this.mainView.OnRowCountChanged();
            }
        }

        /// <summary>Reads the data source again.</summary>
        public void RefreshDataSource()
        {
            if (this.mainView != null) this.mainView.RefreshData();
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            this.Grid.ContextMenuStrip = this.ContextMenuStrip;
            base.OnContextMenuStripChanged(e);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
