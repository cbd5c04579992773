/*
 * Builds the HTML fragments for a checkout page: the consignee address section, the payment and
 * delivery-time section, the order totals, and the coupon and gift card inputs. The address and
 * payment sections each come in two forms, a read-only "item-out" summary with a [修改] link and an
 * "item-in" edit form with a [关闭] link. Their markup calls page script functions such as
 * showForm_consignee, saveDefaultAddress, changePayType, useCoupon and useCard. Saved choices are
 * read from Business.OrderCache, saved addresses from Business.Address and gift cards from
 * Business.GiftCardOp, and nothing here writes back to them. Address fields and the gift card ID
 * pass through HttpUtility.HtmlEncode before insertion.
 */
using System.Data;
using System.Text;
using System.Web;
using RALDATIA.Business;
namespace RALDATIA.User
{
    /// <summary>
    /// 获取订单信息展示相关html
    /// </summary>
    public class OrderHtml
    {

        #region 获取地址

        /// <summary>
        /// Uses the address cached for the user, which may be null; the two-argument overload picks
        /// the view from that.
        /// </summary>
        public static string GetAddress(int userID)
        {
            Model.AddressInfo address = Business.OrderCache.GetDefaultAddress(userID, false);
            return GetAddress(userID, address);
        }

        /// <summary>
        /// A null address, i.e. nothing cached yet, goes straight to the edit form with the
        /// saved-address list; otherwise the read-only summary is shown.
        /// </summary>
        public static string GetAddress(int userID, Model.AddressInfo address)
        {
            //收货人地址       
            if (address == null) return GetAddressDetail(userID, address);
            else
            {
                return GetDefaultAddress(address);
            }

        }
        /// <summary>
        /// Read-only summary of one address; address must be non-null, which GetAddress ensures by
        /// calling this only after its null check. The province cell joins ProvinceName, CityName
        /// and AreaName with no separator before encoding.
        /// </summary>
        public static string GetDefaultAddress(Model.AddressInfo address)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<div class=\"item-out\">");
            sb.Append("<h2>" + "收货人信息&nbsp;<a id='lbtnConsigneeWrite' href='javascript:void(0)'  onclick='showForm_consignee(this)'>[修改]</a>");
            sb.Append("</h1>");
            sb.Append("<div class='middle'>");
            sb.Append("<table>");
            sb.Append("<tr>");
            sb.Append("<td style='width:80px;' align='right'>收货人姓名：</td><td>" + HttpUtility.HtmlEncode(address.Consignee) + "</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<td align='right'>省　　份：</td><td>" + HttpUtility.HtmlEncode(address.ProvinceName + address.CityName + address.AreaName) + "</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<td align='right'>地　　址：</td><td>" + HttpUtility.HtmlEncode(address.Address) + "</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<td align='right'>手机号码：</td><td>" + HttpUtility.HtmlEncode(address.Mobile) + "</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<td align='right'>固定电话：</td><td>" + HttpUtility.HtmlEncode(address.Telphone) + "</td>");
            sb.Append("</tr>");
            sb.Append("</table>");
            sb.Append("</div>");
            sb.Append("</div>");
            return sb.ToString();

        }

        /// <summary>
        /// Same cached lookup as GetAddress(int), but always returns the edit form, whether or not
        /// an address is cached.
        /// </summary>
        public static string GetAddressDetail(int userID)
        {
            Model.AddressInfo address = Business.OrderCache.GetDefaultAddress(userID, false);
            return GetAddressDetail(userID, address);
        }
        /// <summary>
        /// 获取 收获人地址DIV
        /// </summary>
        public static string GetAddressDetail(int userID, Model.AddressInfo address)
        {

            //收货人地址
            string addr = GetAddressDetail(address);
            // The panel stacks the saved-address radio list, then the input form built just above,
            // then a link to add the entry to the saved addresses and the save button; a user with
            // no saved addresses gets an empty list string here.
            string list = GetAddressList(userID);
            StringBuilder consignee = new StringBuilder();
            consignee.Append("<div class='item-in'>");
            consignee.Append("<h2>收货人信息&nbsp;<a id='lbtnConsigneeWrite' href='javascript:void(0)' onclick='close_consignee(this)'>[关闭]</a>");
            consignee.Append("<span style='display:none'><a href='javascript:void(0)' onclick='addNewAddress(this);' style='color:#FF6600;display:{addAddr_Show};'>[创建一个新地址]</a></span>");
            consignee.Append("</h2>");
            consignee.Append("<div class='middle'>");
            consignee.Append("<div id='addressListPanel'>");
            consignee.Append(list);
            consignee.Append("</div>");
            consignee.Append("<div id='consignee_addr'>");
            consignee.Append(addr);
            consignee.Append("</div>");
            consignee.Append("</div>");
            consignee.Append("<div style='padding:10px 0 20px 45px;'><a href='#none' onclick=\"addNewAddress(this);\">[添加到常用地址]</a></div>");
            consignee.Append("<div class='footer'>");
            consignee.Append("<input type='button' class=\"btn\"  value='保存收货人信息' onclick='saveDefaultAddress(this)' />");
            consignee.Append("</div>");
            consignee.Append("</div>");
            //收货人地址结束

            return consignee.ToString();
        }

        #region 获取个人地址信息

        /// <summary>
        /// Returns "" when Business.Address gives a null or empty list. Each address becomes one li
        /// whose IDs are keyed by AddressID, e.g. AddressID 17 gives li id "addr17" and radio id
        /// "addr_17". The label's for attribute points at that radio, so clicking the text selects
        /// it, and the radio and delete link pass the ID to changeConsignee and delAddress.
        /// </summary>
        public static string GetAddressList(int userID)
        {
            var lstAddress = RALDATIA.Business.Address.GetAddresList(userID);
            if (lstAddress == null || lstAddress.Count == 0) return string.Empty;
            StringBuilder list = new StringBuilder();
            list.Append("<div id=\"addressListPanel\">");
            list.Append("<div class=\"cydz\">");
            list.Append("<b>常用地址</b>");
            list.Append("<ul>");
            for (int i = 0; i < lstAddress.Count; i++)
            {
                list.Append("<li id=\"addr" + lstAddress[i].AddressID + "\">");
                list.Append("<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\" style=\"width:98%\">");
                list.Append("<tbody>");
                list.Append("<tr>");
                list.Append("<td style=\"width:20px;\">");
                //生成收货人地址集
                list.Append("<input type=\"radio\" onclick=\"changeConsignee(this,'"
                + lstAddress[i].AddressID + "');\" name=\"rbtnAddr\" addresstype=\"0\" id=\"addr_" + lstAddress[i].AddressID + "\"></td>");
                list.Append("<td>"
                + "<label for=\"addr_" + lstAddress[i].AddressID + "\"><strong>"
                + HttpUtility.HtmlEncode(lstAddress[i].Consignee)
                + "</strong>&nbsp;"
                + HttpUtility.HtmlEncode(lstAddress[i].ProvinceName
                + lstAddress[i].CityName
                + lstAddress[i].AreaName
                + lstAddress[i].Address)
                + "</label></td>");
                list.Append("<td style=\"width:40px\"><a onclick=\"delAddress(this,'" + lstAddress[i].AddressID + "');\" class=\"remark\" href=\"#none\">[删除]</a></td>");
                list.Append("</tr>");
                list.Append("</tbody>");
                list.Append("</table>");
                list.Append("</li>");
            }
            list.Append("</ul>");
            list.Append("</div>");
            list.Append("</div>");
            return list.ToString();
        }

        /// <summary>
        /// Input form for one address. A null address is replaced by an empty one, and a ProvinceID
        /// of 0 is set to 642 before rendering; a non-null address passed in is changed in place by
        /// that step, so the caller sees ProvinceID 642 afterwards.
        /// </summary>
        public static string GetAddressDetail(Model.AddressInfo address)
        {
            StringBuilder sb = new StringBuilder();
            if (address == null) address = new Model.AddressInfo(); 
            if (address.ProvinceID == 0) address.ProvinceID = 642;
 
            sb.Append("<table width='100%' border='0' cellspacing='0'>");
            sb.Append("<tr>");
            sb.Append("<td width='85' align='right' valign='middle'><font color='red'>*</font>收货人姓名：</td>");
            sb.Append("<td align='left' valign='middle'>");
            // Length limits are browser-side only: 20 characters for the consignee name here and
            // 50 for the street address below; this method checks no lengths.
            sb.Append("<input id='txtConsignee' class='txt' type='text' maxlength='20' value='" + HttpUtility.HtmlEncode(address.Consignee) + "'  />&nbsp;");
            sb.Append("</td>");
            sb.Append("</tr>");

            sb.Append("<tr>");
            sb.Append("<td align='right' valign='middle'><font color='red'>*</font>省　　份：</td>");
            sb.Append("<td align='left' valign='middle'>");
            // The province, city and area selects are emitted with no options, and the current IDs
            // go into the hidden inputs hd_province, hd_city and hd_area beside them, e.g. a blank
            // address gives hd_province 642 and hd_city 0.
            sb.Append("<select id=\"txtProvince\" name=\"txtProvince\"><input  type=\"hidden\" id=\"hd_province\"  value=\"" + address.ProvinceID + "\"/>");
            sb.Append("<select id=\"txtCity\" name=\"txtCity\"><input  type=\"hidden\" id=\"hd_city\"  value=\"" + address.CityID + "\"/>");
            sb.Append("<select id=\"txtArea\" name=\"txtArea\"><input  type=\"hidden\" id=\"hd_area\"  value=\"" + address.AreaID + "\"/>");
            sb.Append("</td>");
            sb.Append("</tr>");

            sb.Append("<tr>");
            sb.Append("<td align='right' valign='middle'><font color='red'>*</font>地　　址：</td>");
            sb.Append("<td align='left' valign='middle'>");
            sb.Append("<input id='txtAddress' class='txt' maxlength='50' style='margin-left:2px;width:327px' type='text' value='" + HttpUtility.HtmlEncode(address.Address) + "'  />&nbsp;");
            sb.Append("</td>");
            sb.Append("</tr>");

            sb.Append("<tr>");
            sb.Append("<td align='right' valign='middle'><font color='red'>*</font>手机号码：</td>");
            sb.Append("<td align='left' valign='middle'>");
            sb.Append("<input id='txtMobile' class='txt' type='text' value='" + HttpUtility.HtmlEncode(address.Mobile) + "'  /> &nbsp;或者 固定电话： <input id='txtTelphone' class='txt' type='text' value='" + HttpUtility.HtmlEncode(address.Telphone) + "'  />");
            sb.Append("</td>");
            sb.Append("</tr>");

            sb.Append("</table>");

            return sb.ToString();
        }

        /// <summary>
        /// addressID is parsed only after Common.Verify.IsNumber accepts it. A non-numeric ID, an
        /// ID with no address, or an address whose UserID is not userID all fall back to an empty
        /// AddressInfo, so the form shows only the user's own addresses and a blank one gets
        /// ProvinceID 642.
        /// </summary>
        public static string GetAddressDetailByID(int userID, string addressID)
        {
            Model.AddressInfo address = null;
            if (Common.Verify.IsNumber(addressID))
            {
                address = RALDATIA.Business.Address.GetAddress(int.Parse(addressID));
            }
            if (address == null || address.UserID != userID) address = new Model.AddressInfo();

            return GetAddressDetail(address);
        }

        #endregion


        #endregion

        #region 支付方式
        
        /// <summary>
        /// Shortcut that never forces online-only payment.
        /// </summary>
        public static string GetDefaultPayType(int userID)
        {
            return GetDefaultPayType(userID, false);
        }
        /// <summary>
        /// Read-only pay section built from the cached codes (both "01" when nothing is cached).
        /// With onlineOnly the PayType is set to "02" on the object GetOrderPayType just built,
        /// before the names are read; the cached code itself is not changed.
        /// </summary>
        public static string GetDefaultPayType(int userID, bool onlineOnly)
        {
            Model.OrderPayType payType = Business.OrderCache.GetOrderPayType(userID);
            StringBuilder sb = new StringBuilder();

            sb.Append("<div class=\"item-out\">");
            if (onlineOnly) payType.PayType = "02";//只支持在线支付

            sb.Append("<h2>" + "支付及配送方式&nbsp;<a id='lbtnConsigneeWrite' href='javascript:void(0)'  onclick='showForm_PayType(this)'>[修改]</a>");
            sb.Append("</h1>");
            sb.Append("<div class='middle'>");
            sb.Append("<table>");
            sb.Append("<tr>");
            sb.Append("<td align='right'>支付方式：</td><td>" + payType.PayTypeName + "</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<td align='right'>配送时间：</td><td>" + payType.DeliverTimeName + "</td>");
            sb.Append("</tr>");
            sb.Append("</table>");
            sb.Append("</div>");
            sb.Append("</div>");
            return sb.ToString();
        }


        /// <summary>
        /// 获取支付方式的DIV
        /// </summary>
        public static string GetPayTypeDetail(int userID)
        {
            //支付及配送方式
            Model.OrderPayType payType = Business.OrderCache.GetOrderPayType(userID);
            // GetOrderCatchItem returns 0 when no province is cached, and 0 != 642, so a user with
            // nothing cached is treated as online-only; cash on delivery is offered only when
            // PROVINCE_ID is exactly 642.
            int province = Business.OrderCache.GetOrderCatchItem<int>(userID, "PROVINCE_ID");
            return GetPayTypeDetail(province != 642);

        }

        /// <summary>
        /// 获取支付方式的DIV
        /// </summary>
        public static string GetPayTypeDetail(bool onlineOnly)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<div class=\"item-in\">");
            sb.Append("<h2>" + "支付及配送方式&nbsp;<a id='lbtnConsigneeWrite' href='javascript:void(0)'  onclick='hideForm_PayType(this)'>[关闭]</a>");
            sb.Append("</h1>");
            sb.Append("<div class='middle'>");
            // When onlineOnly is false the cash-on-delivery radio ("01") is emitted pre-checked;
            // when true only the online radio ("02") is emitted, and nothing in the payType group
            // starts checked.
            if (!onlineOnly)
            {
                sb.Append("<table width='100%' border='0' cellspacing='0' cellpadding='0'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' valign='top' style='width:240px'>");
                sb.Append("<input type='radio' name='payType' id=\"pay_cod\"  onclick=\"changePayType('01')\" checked value='01' /><label style='margin-left:2px;' for='pay_cod'>货到付款</label>");
                sb.Append("</td>");
                sb.Append("<td ></td>");
                sb.Append("</tr>");
                sb.Append("</table>");
            }
            sb.Append("<table width='100%' border='0' cellspacing='0' cellpadding='0'>");
            sb.Append("<tr>");
            sb.Append("<td align='left' valign='top' style='width:240px'>");
            sb.Append("<input type='radio' name='payType' id=\"pay_online\" onclick=\"changePayType('02');\"   value='02' /><label style='margin-left:2px;' for='pay_online'>在线支付</label>");
            sb.Append("<div style=\"display:none;margin:20px;\" id=\"online-banks\"><img src=\"/order/images/banks.gif\"></div>");
            sb.Append("</td>");
            sb.Append("<td ></td>");
            sb.Append("</tr>");
            sb.Append("</table>");

            sb.Append("<div id=\"deliver_con\">");

            sb.Append("<table >");
            sb.Append("<tbody>");
            sb.Append("<tr>");
            // Delivery-time radios use the same codes as OrderPayType.DeliverTime; "01" is always
            // pre-checked, whatever is cached, since this overload takes no cached state.
            sb.Append("<th><input type=\"radio\" value=\"01\"  checked=\"checked\"  id=\"ckPayType01\" name=\"deliveryTime\"/></th>");
            sb.Append("<td>只工作日送货</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<th><input type=\"radio\" value=\"02\"  id=\"ckPayType02\" name=\"deliveryTime\"/></th>");
            sb.Append("<td>工作日、双休日与假日均可送货</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<th><input type=\"radio\" value=\"03\"  id=\"ckPayType03\" name=\"deliveryTime\"/></th>");
            sb.Append("<td>只双休日、假日送货</td>");
            sb.Append("</tr>");
            sb.Append("<tr>");
            sb.Append("<td></td><td><span class=\"red\">提醒：此信息将打印在快递面单上，作为快递公司送货的参考依据，个别地区配送可能会有所延误，请谅解！</span></td>");
            sb.Append("</tr>");
            sb.Append("</tbody>");
            sb.Append("</table>");
            sb.Append("</div>");


            sb.Append("<div class='footer'>");
            sb.Append("<input type='button' class='btn'value='保存支付方式及配送时间' onclick='savePayType(this)' />");
            sb.Append("</div>");
            sb.Append("</diV>");
            sb.Append("</div>");

            return sb.ToString();
        }

        #endregion

        #region 订单金额及优惠券礼品卡
        /// <summary>
        /// Prints the amounts as they are in payInfo; OrderPayAmount is shown as given, not
        /// recomputed from the other figures. Money values use "f2", e.g. 12.5 prints as 12.50 with
        /// the current culture's decimal separator, while Freight is appended with its default
        /// ToString.
        /// </summary>
        public static string GetOrderTotal(Model.OrderPayInfo payInfo)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<p><span><em>商品金额：</em>￥" + payInfo.OrderAmount.ToString("f2") + "</span>-<span id=\"sum_discount\"><em>优惠券金额：</em>￥" + payInfo.CouponAmount.ToString("f2") + "</span>-<span id=\"sum_discount\"><em>礼品卡金额：</em>￥" +payInfo.GiftCartAmount.ToString("f2")+ "</span>-<span id=\"sum_discount\"><em>优惠金额：</em>￥" + payInfo.DiscountAmount.ToString("f2") + "</span>");
            sb.Append("+ <span id=\"order_freight\"><em>运费：</em>￥" + payInfo.Freight + "</span></p>");
            sb.Append("<p><span id=\"order_sum\" class=\"price f14\"><em>应付总金额：</em>￥" + payInfo.OrderPayAmount.ToString("f2") + "</span>  </p>");
            return sb.ToString();
        }

        /// <summary>
        /// 获取使用优惠券的预览
        /// </summary>
        /// <param name="payInfo">订单支付信息</param>
        public static string GetOrderCoupon(Model.OrderPayInfo payInfo)
        {
            StringBuilder sb = new StringBuilder();
            // An empty CouponID shows the same entry inputs as GetCouponUnused; otherwise only the
            // applied amount and a cancel link calling cancelCoupon() are shown.
            if (string.IsNullOrEmpty(payInfo.CouponID))
            {
                sb.Append("<span><label>优惠券</label><input class=\"txt\" id=\"txt_coupon\"  type=\"text\" value=\"\" /><label>密码</label><input class=\"txt\" id=\"coupon_pwd\" type=\"text\"  value=\"\" />&nbsp;<input id=\"btn_checkCoupon\"  onclick=\"useCoupon();\" type=\"button\" class=\"btn_yelow\" value=\"验证优惠券\"/>&nbsp;<font class=\"red\">注：使用优惠券后，将不能参加满减活动！</font></span>");
            }
            else
            {
                sb.Append("<span id=\"coupon_msg\">您已经使用了&nbsp;" + payInfo.CouponAmount.ToString("f2") + "&nbsp;的优惠券。</span><span ><a href=\"javascript:cancelCoupon();\">取消</a></span>");
            }
            return sb.ToString();
        }
         
        /// <summary>
        /// Coupon entry inputs alone; the markup matches the empty-CouponID branch of
        /// GetOrderCoupon, so a change to one needs the same change in the other.
        /// </summary>
        public static string GetCouponUnused()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<span>");
            sb.Append("<label>优惠券</label><input class=\"txt\" id=\"txt_coupon\"  type=\"text\" value=\"\" />");
            sb.Append("<label>密码</label><input class=\"txt\" id=\"coupon_pwd\" type=\"text\"  value=\"\" />");
            sb.Append("&nbsp;<input id=\"btn_checkCoupon\"  onclick=\"useCoupon();\" type=\"button\" class=\"btn_yelow\" value=\"验证优惠券\"/>");
            sb.Append("&nbsp;<font class=\"red\">注：使用优惠券后，将不能参加满减活动！</font>");
            sb.Append("</span>");
            return sb.ToString();

        }

        public static string GetGiftCardHtml(int userID, Model.OrderPayInfo payInfo)
        {
            StringBuilder sb = new StringBuilder();
             
            // The applied-card table is shown only when payInfo has a GiftCardID and GiftCardOp
            // finds a card for that ID and password with IsValid set; a missing, unknown or
            // invalid card falls through to the card picker below.
            if (!string.IsNullOrEmpty(payInfo.GiftCardID))
            {
                Model.GiftCard card =  RALDATIA.Business.GiftCardOp.GetGriftCard(payInfo.GiftCardID, payInfo.GiftPassword);
                if (card != null&&card.IsValid)
                {
                    sb.Append("<table class=\"card-table\">");
                    sb.Append("<tr>");
                    sb.Append("<th style=\"width:20%\">卡号</th>");
                    sb.Append("<th style=\"width:20%\">面值</th>");
                    sb.Append("<th style=\"width:10%\">余额</th>");
                    sb.Append("<th style=\"width:20%\">本次使用</th>");
                    sb.Append("<th style=\"width:20%\">有效期</th>");
                    sb.Append("<th style=\"width:10%\">操作</th>");
                    sb.Append("</tr>");
                    sb.Append("<tr>");
                    // Only the card ID comes from payInfo; face value, balance and end date come
                    // from the looked-up card, and the amount used this time from
                    // payInfo.GiftCartAmount.
                    sb.Append("<td>" + HttpUtility.HtmlEncode(payInfo.GiftCardID) + "</td>");
                    sb.Append("<td>" + card.CardValue + "</td>");
                    sb.Append("<td>" + card.Banlance + "</td>");
                    sb.Append("<td><b style=\"color:Red;font-weight:bold;\">" + payInfo.GiftCartAmount.ToString("f2") + "</b></td>");
                    sb.Append("<td>至&nbsp;" + card.EndTime.ToString("yyyy-MM-dd") + "</td>");
                    sb.Append("<td><a href=\"javascript:cancelGiftCard();\">取消</a></td>");
                    sb.Append("</tr>");
                    sb.Append("</table>");

                    return sb.ToString();
                }
            }



            

            // Card picker: the user's cards from GetGriftCardByUser become options whose value and
            // text are both the GIFTCARD_ID column, after a first "-1" option for no choice; with
            // no rows only a plain message is returned.
            DataTable dt = RALDATIA.Business.GiftCardOp.GetGriftCardByUser(userID);
            if (dt == null || dt.Rows.Count == 0)
            {
                sb.Append("你没有可用的礼品卡");
            }
            else
            {
                sb.Append("<span>");
                sb.Append("<label><input type=\"hidden\" id=\"hd_card_pwd\" /><input type=\"hidden\" id=\"card_value\" />卡号</label>");
                sb.Append("<select class=\"txt\" id=\"card_id\" type=\"text\" value=\"\" style=\"padding:0;text-align:center;\">");
                sb.Append("<option value=\"-1\">--请选择您的卡号--</option>");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("<option value=\""+dt.Rows[i]["GIFTCARD_ID"]+"\">"+dt.Rows[i]["GIFTCARD_ID"]+"</option>");
                }
                sb.Append("</select>");
                sb.Append("<label>密码</label><input class=\"txt\" id=\"card_pwd\" type=\"text\" value=\"\" />");
                sb.Append("&nbsp;<input id=\"btn_checkCard\" onclick=\"useCard();\" type=\"button\" class=\"btn_yelow\" value=\"添加\" />");
                sb.Append("</span>");
            }

            return sb.ToString();
        }



        /// <summary>
        /// Same card picker as the fallback branch of GetGiftCardHtml, for when no card is applied;
        /// a change to one copy needs the same change in the other.
        /// </summary>
        public static string GetGiftCardUnused(int userID)
        {
            StringBuilder sb = new StringBuilder();


            DataTable dt = RALDATIA.Business.GiftCardOp.GetGriftCardByUser(userID);
            if (dt == null || dt.Rows.Count == 0)
            {
                sb.Append("你没有可用的礼品卡");
            }
            else
            {
                sb.Append("<span>");
                sb.Append("<label><input type=\"hidden\" id=\"hd_card_pwd\" /><input type=\"hidden\" id=\"card_value\" />卡号</label>");
                sb.Append("<select class=\"txt\" id=\"card_id\" type=\"text\" value=\"\" style=\"padding:0;text-align:center;\">");
                sb.Append("<option value=\"-1\">--请选择您的卡号--</option>");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    sb.Append("<option value=\"" + dt.Rows[i]["GIFTCARD_ID"] + "\">" + dt.Rows[i]["GIFTCARD_ID"] + "</option>");
                }
                sb.Append("</select>");
                sb.Append("<label>密码</label><input class=\"txt\" id=\"card_pwd\" type=\"text\" value=\"\" />");
                sb.Append("&nbsp;<input id=\"btn_checkCard\" onclick=\"useCard();\" type=\"button\" class=\"btn_yelow\" value=\"添加\" />");
                sb.Append("</span>");
            }

            return sb.ToString();
             

        }
        #endregion 
    }


}
