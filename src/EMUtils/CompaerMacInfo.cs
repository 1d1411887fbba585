/*
 * Orders MacInfo objects by their _macType converted to an integer, highest first. A null sorts
 * before any non-null object, and two nulls compare equal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace EMUtils
{
    public class CompaerMacInfo : IComparer<MacInfo>
    {
        public int Compare(MacInfo objPre, MacInfo objCur)
        {
            if (objPre == null && objCur == null)
            {
                return 0;
            }
            if (objPre == null)
            {
                return -1;
            }
            if (objCur == null)
            {
                return 1;
            }

            // Descending order: types 3 and 1 give -1 here, so List.Sort puts the object with type
            // 3 first.
            if (Convert.ToInt32(objPre._macType) < Convert.ToInt32(objCur._macType))
            {
                return 1;
            }
            if (Convert.ToInt32(objPre._macType) > Convert.ToInt32(objCur._macType))
            {
                return -1;
            }
            return 0;
        }
    }
}
