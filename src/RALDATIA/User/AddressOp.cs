/*
 * Fetches a user's saved addresses one page at a time, and renders an address list as the HTML
 * radio-button table used on the order page. The table ends with an extra row for adding a new
 * address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

using RALDATIA.Common;
using RALDATIA.Model;
namespace RALDATIA.User
{
    public static class AddressOp
    {
        /// <summary>
        /// 根据userID取出用户的地址
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static DataTable GetAddressTable(int userID, int index, out int rowsCount)
        {
            // rowsCount is assigned before the guard so the out parameter is set even when a
            // negative index returns null.
            rowsCount = 0;
            if (index < 0) return null;

            // The page size is fixed at 5. index, this size and the AddressID field are passed to
            // DataQuery.GetResult, which returns the rows and the total count.
            int pageSize = 5;

            string[] properties = { "ADDRESS_ID", "USER_ID", "PROVINCE", "CITY", 
                "ADDRESS", "CONSIGNEE", "TELPHONE", "MOBILE"};

            DataQuery dq = new DataQuery("WEB_ADDRESS");
            dq.AddQueryParam("USER_ID", userID);
            return dq.GetResult(properties, index, pageSize, (int)AddressInfo.Fields.AddressID,
                null, out rowsCount);
        }

        public static string GetOrderAddressList(List<RALDATIA.Model.AddressInfo> addressList)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<table width=\"100%\" class=\"order-ad-list\">");

            sb.Append("<tbody>");
            // Iterates from the end, so the last address in the list is rendered first.
            for (int i = addressList.Count - 1; i >= 0; --i)
            {
                int addressID = addressList[i].AddressID;

                // The mobile number is shown when present; otherwise the landline is shown, even
                // if that is empty too.
                string tel = String.IsNullOrEmpty(addressList[i].Mobile) ? addressList[i].Telphone : addressList[i].Mobile;

                sb.Append("<tr>");
                sb.Append("<td width=\"20px\"><input type=\"radio\"\" name=\"rbtnAddr\" value=\"" + addressID + "\" onclick=\"selectConginee()\" addresstype=\"1\" id=\"addr_" + addressID + "\"></td>");
                // All user-entered text is HTML-encoded. addressID is an int, so it is inserted
                // into attributes and script calls as digits.
                sb.Append("<td ><strong>" + HttpUtility.HtmlEncode(addressList[i].Consignee) + "</strong>&emsp;" + HttpUtility.HtmlEncode(addressList[i].ProvinceName) + "&emsp;" + HttpUtility.HtmlEncode(addressList[i].CityName) + "&emsp;" + HttpUtility.HtmlEncode(addressList[i].AreaName)
                    + "&emsp;" + HttpUtility.HtmlEncode(addressList[i].Address) + "&emsp;" + HttpUtility.HtmlEncode(tel)
                            + "</td>");
                sb.Append("<td width=\"40px\"><a href=\"javascript:modifyAddress('" + addressID + "');\">编辑</a></td>");
                sb.Append("<td width=\"40px\"><a href=\"javascript:deleteAddress('" + addressID + "');\">删除</a></td>");
                sb.Append("</tr>");
            }
            // The closing row always follows the addresses, even for an empty list. Its radio has
            // no value and shares the name rbtnAddr, so selecting it clears any address choice and
            // calls showAddress().
            sb.Append("<tr>");
            sb.Append("<td width=\"20px\"><input type=\"radio\" onclick=\"showAddress();\" name=\"rbtnAddr\"/></td>");
            sb.Append("<td >添加新地址</td>");
            sb.Append("<td ></td>");
            sb.Append("</tr>");
            sb.Append("</tbody>");
            sb.Append("</table>");
            return sb.ToString();
        }
    }
}
