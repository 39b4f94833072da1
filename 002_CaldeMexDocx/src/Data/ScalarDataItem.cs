/*
 * Wraps a text value as a DataItem, keeping it in InnerData and returning it from ToString.
 */
using System;

namespace CaldeMex.Docx.Data
{
    [Serializable]
    public class ScalarDataItem : DataItem
    {
        public ScalarDataItem(string text)
        {
            this.InnerData = text;
        }

        public override string ToString()
        {
            return this.InnerData.ToString();
        }
    }
}
