/*
 * Holds a DateTime and renders it with the format carried by its Name, or with default ToString
 * when that format is empty.
 */
using System;

namespace CaldeMex.Docx.Data
{
    public class DateDataItem: DataItem
    {
        public DateDataItem()
        {
            this.InnerData = DateTime.MinValue;
        }
        public DateDataItem(DateTime value)
        {
            this.InnerData = value;
        }
        public override string ToString()
        {
            // Relies on Name already being assigned, as ProcessNode does before rendering.
            if(Name.Format == "")
                return InnerData.ToString();
            else
                return ((DateTime)InnerData).ToString(Name.Format);
        }
    }
}
