/*
 * Renders the user's address screens as HTML strings. These are a table of saved addresses with
 * edit and delete links, an edit form with chained province, city and area selects, an order-page
 * address block, and a list of up to three saved addresses. Records and region rows come from
 * RALDATIA.Business.Address, with regions fetched by parent ID. The markup calls client-side
 * functions such as dispayAddress, DeleteAddress, ShowCity and editAddress, which the hosting page
 * has to provide for the links and handlers to work. User-entered text is HTML- or
 * attribute-encoded before it is embedded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.Business;
namespace RALDATIA.User
{
    public class Address
    {
        public Address()
        { 
        
        }

        /// <summary>
        /// Emits a header row and then one row per address of userID, so an empty list gives a
        /// table with only the header.
        /// </summary>
        public static string GetAddressList(int userID)
        {
            StringBuilder html = new StringBuilder();

            html.Append(@"    <table width=""793"">");
            html.Append(@"        <tbody>");
            html.Append(@"            <tr>");
            html.Append(@"                <th class=""wdyhjuanbianma"" bgcolor=""#f1f1f1"" align=""center"" width=""115"" valign=""middle"" height=""30"">收货人</td>");
            html.Append(@"                <th class=""wdyhjuanbianma"" bgcolor=""#f1f1f1"" align=""center"" width=""410"" valign=""middle"" height=""40"">详细地址</td>");
            html.Append(@"                <th class=""wdyhjuanbianma"" bgcolor=""#f1f1f1"" align=""center"" width=""122"" valign=""middle"" height=""50""> 电话/手机 </td>");
            html.Append(@"                <th class=""wdyhjuanbianma1"" bgcolor=""#f1f1f1"" align=""center"" width=""126"" valign=""middle"" height=""40"">操作</td>");
            html.Append(@"            </tr>");

            List<AddressInfo> list = Business.Address.GetAddresList(userID);
            for (int i = 0; i < list.Count; i++)
            {
                string telphone = list[i].Telphone;
                string mobile = list[i].Mobile;
                // The "-" placeholder is applied before encoding, so a missing phone or mobile
                // still shows a visible cell value.
                if (string.IsNullOrEmpty(telphone))
                {
                    telphone = "-";
                }
                if (string.IsNullOrEmpty(mobile))
                {
                    mobile = "-";
                }
                telphone = System.Web.HttpUtility.HtmlEncode(telphone);
                mobile = System.Web.HttpUtility.HtmlEncode(mobile);
                // AddressID is an int, so the javascript: links below receive only digits and an
                // optional sign.
                int id = list[i].AddressID;
                html.Append(@"<tr>");
                html.Append(@"<td class=""bianhaodi"" align=""center"" width=""115"" valign=""middle"" height=""50"">" + System.Web.HttpUtility.HtmlEncode(list[i].Consignee) + "</td>");
                html.Append(@"<td class=""bianhaodi"" align=""center"" valign=""middle"" height=""50"">" + System.Web.HttpUtility.HtmlEncode(list[i].Address) + "</td>");
                html.Append(@"<td class=""bianhaodi"" align=""center"" width=""122"" valign=""middle"" height=""50"">" + telphone + "&nbsp;/" + "&nbsp;" + mobile + "</td>");
                html.Append(@"<td class=""bianhaodi1"" align=""center"" width=""126"" valign=""middle"" height=""50"">"
                            + "<a style=\"margin-right:5px\" href=\"javascript:dispayAddress(" + id + ")\">编辑</a>"
                            + "<a href=\"javascript:DeleteAddress(" + id + ")\">删除</a>"
                            + "</td>");
                html.Append(@"</tr>");
            }
            html.Append(@"</tbody>");
            html.Append(@"</table>");
            return html.ToString();
        }

        /// <summary>
        /// A negative addressID returns a blank form for a new address. Otherwise the result is
        /// null when the address does not exist or belongs to a different user, so callers must
        /// handle null as well as HTML.
        /// </summary>
        public static string GetAddress(int userID, int addressID)
        {
            if (addressID < 0)
            {
                // The blank form uses ID -1 and region IDs -1, which SetAddress turns into an
                // unselected province list and placeholder-only city and area lists.
                return SetAddress(-1, "", -1, -1, -1, "", "", "");
            }
            AddressInfo address = Business.Address.GetAddress(addressID);
            if (address == null)
            {
                return null;
            }
            // This ownership check keeps one user from loading another user's address by ID.
            if (userID == address.UserID)
            {
                string consignee = address.Consignee;
                int provinceID = address.ProvinceID;
                int cityID = address.CityID;
                int areaID = address.AreaID;
                string ad = address.Address;
                string telphone = address.Telphone;
                string mobile = address.Mobile;
                return SetAddress(addressID, consignee, provinceID, cityID, areaID, ad, telphone, mobile);
            }
            return null;
        }

        /// <summary>
        /// Builds the edit form. The three option lists are chained: provinces come from parent 0,
        /// cities from the chosen province and areas from the chosen city.
        /// </summary>
        public static string SetAddress(int AddressID, string consignee, int provinceID, int cityID, int areaID, string address, string telphone, string mobile)
        {
            // Encoding happens first because each value is placed inside a double-quoted value
            // attribute.
            consignee = System.Web.HttpUtility.HtmlAttributeEncode(consignee);
            address = System.Web.HttpUtility.HtmlAttributeEncode(address);
            telphone = System.Web.HttpUtility.HtmlAttributeEncode(telphone);
            mobile = System.Web.HttpUtility.HtmlAttributeEncode(mobile);
            // Example for a new address (provinceID -1, cityID -1, areaID -1): provinces load from
            // parent 0 with none selected, while cities and areas get only the placeholder because
            // their parent is -1.
            string provinceOption = GetRegionOption(0, provinceID);
            string cityOption = GetRegionOption(provinceID, cityID);
            string areaOption = GetRegionOption(cityID, areaID);

            StringBuilder html = new StringBuilder();
            
            html.Append(@"<div class=""zhxinxi""><div style=""float:left;"">收货地址</div><div id=""CancelEdit"" style=""float:right;display:none"">"
                         + @"<a href=""javascript:CancelEdit()"">[取消编辑]</a></div></div>");
            html.Append(@"<div class=""zhxinxi1"">");
            html.Append(@"<div class=""zhxinxi2"">");
            html.Append(@"<table>");
            html.Append(@"<tr>");
            html.Append(@"<th>");
            html.Append(@"<b>*</b>");
            html.Append(@"收货人：");
            html.Append(@"</th>");
            html.Append(@"<td>");
            // The hidden txtID carries the address ID to client script; it is -1 for the blank
            // form from GetAddress.
            html.Append(@"<input type=""hidden"" value=""" + AddressID + @""" id=""txtID"" />");
            html.Append(@"<input class=""gerenyonghuze"" onblur=""checkUserName()"" type=""text"" value=""" + consignee + @""" id=""txtName""><span class=""ckjw"" style=""display:none;""></span>");
            html.Append(@"</td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<th>");
            html.Append(@"<b>*</b>");
            html.Append(@"地址：");
            html.Append(@"</th>");
            html.Append(@"<td>");
            html.Append(@"<select class=""szdizi"" id=""txtProvince"" onchange=ShowCity()>");
            // Only the province select gets a fixed placeholder here; city and area have one only
            // when GetRegionOption returns it for parent -1.
            html.Append(@"<option value=""-1"">请选择</option>");
            html.Append(provinceOption);
            html.Append(@"</select>");
            html.Append(@"<select class=""szdizi1"" id=""txtCity"" onchange=""ShowArea()"">");
            html.Append(cityOption);
            html.Append(@"</select>");
            html.Append(@"<select class=""szdizi1"" id=""txtArea"" onchange=""ShowAddress()"">");
            html.Append(areaOption);
            html.Append(@"</select>");
            html.Append(@"<td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<th >");
            html.Append(@"<b>*</b>");
            html.Append(@"联系地址：");
            html.Append(@"</th>");
            html.Append(@"<td>");
            html.Append(@"<span id=""spanDiz""></span>");
            html.Append(@"<input class=""gerenyonghuze1"" type=""text"" value=""" + address + @""" id=""txtAddress"">");
            html.Append(@"</td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<th>");
            html.Append(@"<b>*</b>");
            html.Append(@"手机号码：");
            html.Append(@"</th>");
            html.Append(@"<td>");
            html.Append(@"<input class=""gerenyonghuze"" onblur=""checkMobile()"" value=""" + mobile + @"""  type=""text"" id=""txtMobile"">");
            html.Append(@"<span class=""ckjw"">以便接收订单进度的短信通知</span>");
            html.Append(@"</td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<th>");
            html.Append(@"<b>*</b>");
            html.Append(@"固定号码：");
            html.Append(@"</th>");
            html.Append(@"<td>");
            html.Append(@"<input class=""gerenyonghuze""   value=""" + telphone + @"""  type=""text"" id=""txtTelphone"">");
            html.Append(@"<span class=""ckjw"">以便接收订单进度的短信通知</span>");
            html.Append(@"</td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<td colspan=""2"" style=""text-align:center;"">");
            html.Append(@"<a href=""javascript:editAddress()"">");
            html.Append(@"<img id=""btnSave"" src=""/images/baochunxindxx.jpg"">");
            html.Append(@"</a>");
            html.Append(@"</td>");
            html.Append(@"</tr>");
            html.Append(@"</table>");
            html.Append(@"</div>");
            html.Append(@"</div>");

            return html.ToString();
        }


        /// <summary>
        /// Returns option tags for the children of regionID, marking the one whose RegionID equals
        /// selID as selected. A regionID of -1 returns only the placeholder, and a null table
        /// returns an empty string.
        /// </summary>
        static string GetRegionOption(int regionID, int selID)
        {
            if (regionID == -1)
            {
                return @"<option value=""-1"">请选择</option>";
            }
            DataTable table = Business.Address.GetRegion(regionID);
            if (table == null)
            {
                return "";
            }
            StringBuilder str = new StringBuilder();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Matching is on the int value: with selID 3, only the row whose RegionID is 3
                // gets the selected attribute.
                int val = (int)table.Rows[i]["RegionID"];
                if (val == selID)
                {
                    str.Append(@"<option selected value=""" + table.Rows[i]["RegionID"] + @""">" + table.Rows[i]["RegionName"] + @"</option>");
                }
                else
                {
                    str.Append(@"<option value=""" + table.Rows[i]["RegionID"] + @""">" + table.Rows[i]["RegionName"] + @"</option>");
                }
            }
            return str.ToString();
        }

        /// <summary>
        /// Builds the order-page address block. A null address is replaced by an empty AddressInfo
        /// with AreaID -1, so the form still renders. The province, city and area selects are
        /// emitted with no options from the server.
        /// </summary>
        public static string SetAddress(AddressInfo address)
        {
            if (address == null)
            {
                address = new AddressInfo();
                address.AreaID = -1;
            }

            StringBuilder html = new StringBuilder();
            html.Append(@"<div id=""address_info"">");
            html.Append(@"<table>");
            html.Append(@"<tbody>");
            html.Append(@"<tr>");
            html.Append(@"<td><font color=""red"">*</font>收&nbsp;货&nbsp;人：</td>");
            // Each stored text field goes into a value attribute through HtmlAttributeEncode.
            html.Append(@"<td><input type=""text"" maxlength=""20"" size=""20""  onblur=""checkConsignee()"" value=""" + System.Web.HttpUtility.HtmlAttributeEncode(address.Consignee) + @""" maxlength=""20"" class=""txt"" id=""txtConsignee""></td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<td><font color=""red"">*</font>省&nbsp;市&nbsp;区：</td><td><span>");
            html.Append(@"<select id=""province""></select><select id=""city""></select><select id=""area""></select>");
            html.Append(@"&emsp;<b class=""red"">目前只开通北京地区会员购物配送业务，敬请期待开通更多地区为您服务</b></td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<td><font color=""red"">*</font>地&emsp;&emsp;址：</td><td><input  onblur=""checkAddress()""  maxlength=""46"" size=""46""  type=""text"" value=""" + System.Web.HttpUtility.HtmlAttributeEncode(address.Address) + @""" id=""txtAddress""></td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<td>&nbsp;邮&emsp;&emsp;编：</td><td><input type=""text"" value=""" + System.Web.HttpUtility.HtmlAttributeEncode(address.PostCode) + @""" id=""Text1""></td>");
            html.Append(@"</tr>");
            html.Append(@"<tr>");
            html.Append(@"<td><font color=""red"">*</font>手机号码：</td><td><input type=""text"" maxlength=""20"" size=""26"" onblur=""checkMobile()""  value=""" + System.Web.HttpUtility.HtmlAttributeEncode(address.Mobile) + @""" id=""txtMobile""/>"
                + @"&emsp;&emsp;固定电话：<input maxlength=""20"" size=""26"" onblur=""checkTelphone()""   " + "type=\"text\" value=\"" + System.Web.HttpUtility.HtmlAttributeEncode(address.Telphone) + @""" id=""txtTelphone""/></td>");
            html.Append(@"</tr>");
            html.Append(@"</tbody>");
            html.Append(@"</table>");
            html.Append(@"</div>");

            return html.ToString();
        }

        /// <summary>
        /// Lists at most the first three addresses (i &lt; 3): five saved gives the first three. A
        /// null or empty list returns an empty string, so no block is shown at all.
        /// </summary>
        public static string SetAddressList(List<AddressInfo> addressList)
        {
            StringBuilder sb = new StringBuilder();
            if (addressList != null && addressList.Count > 0)
            {
                sb.Append(@"<div class=""order-ad-list"">");
                sb.Append(@"<b style=""font-weight:700;"">常用地址</b>");
                sb.Append(@"<table width=""100%"">");
                sb.Append(@"<tbody>");
                for (int i = 0; i < addressList.Count && i < 3; i++)
                {
                    int key = addressList[i].AddressID;
                    sb.Append(@"<tr>");
                    // The radio id is addr_ followed by AddressID. selConsignee and deleteAddress
                    // receive the same ID as a quoted string.
                    sb.Append(@"<td width=""20px""><input type=""radio"" onclick=""selConsignee(this,'" + key + @"');"" name=""rbtnAddr"" addresstype=""1"" id=""addr_" + key + @"""></td>");
                    sb.Append(@"<td ><strong>" + System.Web.HttpUtility.HtmlEncode(addressList[i].Consignee) + @"</strong>&emsp;" + System.Web.HttpUtility.HtmlEncode(addressList[i].Address) + @"</td>");
                    sb.Append(@"<td width=""40px""><a href=""javascript:deleteAddress('" + key + @"');"">[删除]</a></td>");
                    sb.Append(@"</tr>");
                }
                sb.Append(@"</tbody>");
                sb.Append(@"</table>");
                sb.Append(@"</div>");

            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a complete select element with objID as its id, a -1 placeholder and the children
        /// of parentID. Selection compares RegionID as text with seletedID, so "12" matches only an
        /// exact "12".
        /// </summary>
        protected static string GetRegion(string objID, int parentID, string seletedID)
        {
            StringBuilder html = new StringBuilder();
            DataTable tabAreas = Business.Address.GetRegion(parentID);
            html.Append(@"<select onchange=""checkAear(this);"" id=""" + objID + @""">");
            html.Append(@"<option value=""-1"">请选择</option>");
            for (int i = 0; i < tabAreas.Rows.Count; i++)
            {
                string regionID = tabAreas.Rows[i]["RegionID"].ToString();
                // String comparison means a selected value with spaces or leading zeros selects
                // nothing, leaving the placeholder shown.
                if (regionID == seletedID)
                {
                    html.Append(@"<option selected=""selected"" value=""" + tabAreas.Rows[i]["RegionID"] + @""">" + tabAreas.Rows[i]["RegionName"] + @"</option>");
                }
                else
                {
                    html.Append(@"<option value=""" + tabAreas.Rows[i]["RegionID"] + @""">" + tabAreas.Rows[i]["RegionName"] + @"</option>");
                }
            }
            html.Append(@"</select>");
            return html.ToString();
        }
    }
}
