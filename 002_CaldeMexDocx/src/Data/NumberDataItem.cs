/*
 * Holds a boxed number of whichever width it was built from and renders it with the format from
 * its Name.
 */
using System;

namespace CaldeMex.Docx.Data
{
    public class NumberDataItem: DataItem
    {
        public NumberDataItem()
        {
            // The parameterless form stores a boxed int zero.
            this.InnerData = 0;
        }

        public NumberDataItem(long val)
        {
            this.InnerData = val;
        }
        public NumberDataItem(short val)
        {
            this.InnerData = val;
        }
        public NumberDataItem(int val)
        {
            this.InnerData = val;
        }
        public NumberDataItem(double val)
        {
            this.InnerData = val;
        }
        public NumberDataItem(float val)
        {
            this.InnerData = val;
        }
        public NumberDataItem(decimal val)
        {
            this.InnerData = val;
        }
        public override string ToString()
        {
            string result;
            // Both a null and an empty format skip formatting.
            if (string.IsNullOrEmpty(Name.Format)) result = this.InnerData.ToString();
            else
            {
                // Each fallback catches any exception. Because unboxing needs the exact stored
                // type, the double and decimal attempts only succeed when InnerData already holds
                // that type, and the last step drops the format altogether.
                try { result = ((IFormattable)InnerData).ToString(Name.Format, null); }
                catch
                {
                    try { result = ((double)InnerData).ToString(Name.Format); }
                    catch
                    {
                        try { result = ((decimal)InnerData).ToString(Name.Format); }
                        catch { result = this.InnerData.ToString(); }
                    }
                }
            }
            
            return result;
        }
    }
}
