// Stand-in for the commercial Telerik RadGrid and RadComboBox (Telerik.Web.UI): only the members
// that this library calls. The grid holds its data source and paging state and hands them to its
// caller; it renders nothing.
using System.Collections.Generic;
using System.Web.UI;

namespace Telerik.Web.UI
{
    public class RadGrid : Control
    {
        private readonly List<GridDataItem> items = new List<GridDataItem>();

        public object DataSource { get; set; }
        public int CurrentPageIndex { get; set; }
        public int PageSize { get; set; } = 10;
        public bool AllowCustomPaging { get; set; }
        public int VirtualItemCount { get; set; }
        public IList<GridDataItem> Items { get { return items; } }

        /// <summary>The grid's sort expression: none, as no page sorts this grid.</summary>
        public string GetSortString()
        {
            return null;
        }
    }

    /// <summary>A row of the grid; like the grid's own rows it is a naming container, so FindControl finds the controls in its cells.</summary>
    public class GridDataItem : Control, INamingContainer
    {
        private readonly IDictionary<string, object> dataKeyValues;

        public GridDataItem(IDictionary<string, object> dataKeyValues)
        {
            this.dataKeyValues = dataKeyValues;
        }

        /// <summary>Throws KeyNotFoundException for a name that is not one of the grid's data keys.</summary>
        public object GetDataKeyValue(string keyName)
        {
            return dataKeyValues[keyName];
        }
    }

    public class RadComboBox : Control
    {
        public string SelectedValue { get; set; }
    }
}
