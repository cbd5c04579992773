/*
 * Builds the storefront's shared page chrome as raw HTML strings and writes it into Literal
 * controls. This covers the <head> block with the opening <body> tag, a top bar that changes with
 * the session's login state, a search area with CMS-driven hot keywords and a hot-sale carousel, a
 * category menu, a mini cart and footers that close the body. Header methods begin with
 * SetPageHead, or an inline copy of its head markup in the group-buy header, and append to the
 * Literal's existing text. Content comes from the web session, the query string, CMS lists, the
 * shopping cart and product lookups. Only the category menu HTML is stored across requests, in the
 * local cache.
 */
namespace RALDATIA.PageBase
{
    using RALDATIA.Business;
    using RALDATIA.Common;
    using RALDATIA.Model;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Web;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Stateless helper with only static members; each public Set* method renders one fixed region
    /// of a page into the Literal it is given, using the PageBase for title, assets, session and
    /// review mode.
    /// </summary>
    public class PageHelper
    {
        /// <summary>
        /// Writes the full site footer: a back-to-top link, five help columns, a newsletter
        /// subscription box, contact and about links, an external script block and the closing
        /// &lt;/body&gt; tag.
        /// </summary>
        public static void SetCommonFooter(Literal lt, PageBase basePage)
        {
            // The builder's initial capacity is only a hint; it grows as the appends below exceed
            // it.
            StringBuilder footer = new StringBuilder(3);
            footer.Append("<div class=\"foot-title\">");
            footer.Append("<div class=\"top\">");
            footer.Append("<a href=\"#\">TOP</a>");
            footer.Append("</div>");
            footer.Append("</div>");
            footer.Append("<div class=\"foot-content\">");
            footer.Append("<div class=\"foot-help\">");
            footer.Append("<div class=\"help-list\">");
            footer.Append("<div class=\"help-div\">");
            footer.Append("<p class=\"help-title title1\"></p>");
            footer.Append("<ul>");
            footer.Append("<li><a href=\"/help/3.html\">购物流程</a></li>");
            footer.Append("<li><a href=\"/help/4.html\">注册新用户</a></li>");
            footer.Append("</ul>");
            footer.Append("</div>");
            footer.Append("<div class=\"help-div\">");
            footer.Append("<p class=\"help-title title2\"></p>");
            footer.Append("<ul>");
            footer.Append("<li><a href=\"/help/5.html\">如何退款</a></li>");
            footer.Append("<li><a href=\"/help/6.html\">支付方式</a></li>");
            footer.Append("<li><a href=\"/help/7.html\">发票制度说明</a></li>");
            footer.Append("</ul>");
            footer.Append("</div>");
            footer.Append("<div class=\"help-div\">");
            footer.Append("<p class=\"help-title title3\"></p>");
            footer.Append("<ul>");
            footer.Append("<li><a href=\"/help/8.html\">配送收费标准</a></li>");
            footer.Append("<li><a href=\"/help/9.html\">订单处理时间</a></li>");
            footer.Append("</ul>");
            footer.Append("</div>");
            footer.Append("<div class=\"help-div\">");
            footer.Append("<p class=\"help-title title4\"></p>");
            footer.Append("<ul>");
            footer.Append("<li><a href=\"/help/10.html\">产品投诉</a></li>");
            footer.Append("<li><a href=\"/help/11.html\">订单跟踪</a></li>");
            footer.Append("<li><a href=\"/help/12.html\">退换货物</a></li>");
            footer.Append("</ul>");
            footer.Append("</div>");
            // The fifth help column holds two images that link to the subscription page, plus the
            // e-mail subscription input.
            footer.Append("<div class=\"help-div\" style=\"margin-rigth:0;\">");
            footer.Append("<p class=\"help-title title5\"></p>");
            footer.Append("<p style=\"padding:10px 35px\">");
            footer.Append("<a target=\"_blank\" href=\"/subscription/subscription.aspx\"><img width=\"57\" height=\"70\" src=\"/subscription/images/book_03.jpg\" /></a>");
            footer.Append("<a target=\"_blank\" href=\"/subscription/subscription.aspx\"><img width=\"57\" height=\"70\" style=\"margin-left:5px;\" src=\"/subscription/images/book_01.jpg\" /></a>");
            footer.Append("</p>");
            footer.Append("<p class=\"p-subscription\">");
            // The input shows its prompt text when empty: focus clears the value only while it
            // still equals the prompt, and blur restores the prompt only when the field was left
            // empty.
            footer.Append("<input id=\"fw_subscribe_email\" type=\"text\" onblur=\"if(this.value==''){this.value='请输入您的Email地址';}\" onfocus=\"if(this.value=='请输入您的Email地址'){this.value='';}\" value=\"请输入您的Email地址\">");
            footer.Append("<a id=\"fw_subscribe\" href=\"javascript:void(0);\"><img width=\"36\" height=\"18\" src=\"/images/fwui/dubvbutton.jpg\"></a>");
            footer.Append("</p>");
            footer.Append("</div>");
            footer.Append("</div>");
            footer.Append("</div>");
            footer.Append("<div class=\"foot-about\">");
            footer.Append("<p><img width=\"316\" height=\"18\" src=\"/images/fwui/qgdh.jpg\"></p>");
            footer.Append("<p><span class=\"email-icon\"><img width=\"25\" height=\"20\" src=\"/images/fwui/yx.jpg\"></span>福蛙咨询信箱&#12288;service@shop.example</p>");
            footer.Append("<p><a href=\"/about.aspx?id=22\">关于我们</a>&#12288;|&#12288;<a href=\"/about.aspx?id=23\">诚聘英才</a>&#12288;|&#12288;<a href=\"/about.aspx?id=24\">免责条款</a>&#12288;|&#12288;<a href=\"/about.aspx?id=25\">联系我们</a></p>");
            footer.Append("<p>Copyright@&nbsp;2011&nbsp;Norvoro&nbsp;ALL&nbsp;Rights&nbsp;Reserved&#12288;<a target=\"_blank\" href=\"http://www.miibeian.gov.cn\">京ICP备00000000号</a>&#12288;福蛙食品</p>");
            footer.Append("</div>");
            footer.Append("</div>");
            // The same external script block is also emitted by SetEmptyFooter, so both footer
            // variants load it.
            footer.Append("<script type=\"text/javascript\">");
            // The scheme is chosen to match the current page's protocol, so the loaded script is
            // requested over the same scheme as the page.
            footer.Append("var _bdhmProtocol = ((\"https:\" == document.location.protocol) ? \" https://\" : \" http://\");");
            // %3C and %3E are turned back into angle brackets at run time, so no literal closing
            // script tag appears inside this inline script; such a tag would end the block early.
            footer.Append("document.write(unescape(\"%3Cscript src='\" + _bdhmProtocol + \"hm.baidu.com/h.js%3FYOUR_BAIDU_TONGJI_ID' type='text/javascript'%3E%3C/script%3E\"));");
            footer.Append("</script>");
            // The footer closes the body that SetPageHead, SetBaseHeadV2 or SetTuanHeader opened,
            // so it must be paired with one of those headers.
            footer.Append("</body>");
            // Unlike the other Set* methods, this assignment replaces whatever the Literal already
            // held instead of appending to it, so the footer needs a Literal of its own.
            lt.Text = footer.ToString();
        }

        /// <summary>
        /// Renders the full storefront header in a fixed order: head and &lt;body&gt;, top bar,
        /// logo and search, hot keywords, hotline image, hot-sale carousel, category menu, main
        /// navigation and mini cart.
        /// </summary>
        public static void SetCommonHeader(Literal lt, PageBase basePage)
        {
            // The head markup goes into the Literal first, and the body markup built here is
            // appended after it once it is complete.
            SetPageHead(lt, basePage);
            // The search box value comes from the request query string and is already
            // attribute-encoded, or it falls back to the default term.
            string keyWord = GetKeyWord();
            StringBuilder result = new StringBuilder();
            result.Append("<div id=\"fw_top\">");
            result.Append("<div class=\"center\">");
            // A UserID of zero or less is treated as anonymous; any positive ID counts as a
            // signed-in user whose login name is shown.
            if (basePage.webSession.UserID <= 0)
            {
                result.Append("<div id=\"fw_welcome\">您好，欢迎光临大嘴福蛙食品网！</div>");
            }
            else
            {
                // The login name is HTML-encoded before it is inserted, so markup characters in it
                // show as text.
                result.Append("<div id=\"fw_welcome\">您好，" + HttpUtility.HtmlEncode(basePage.webSession.LoginName) + ",欢迎光临大嘴福蛙食品网！</div>");
            }
            result.Append("<div id=\"fw_tool\">");
            // Anonymous visitors get login and register links; signed-in users get their name,
            // linked to the order page, and a logout link.
            if (basePage.webSession.UserID <= 0)
            {
                result.Append("<a href=\"/user/login.aspx\">登录</a>&nbsp;|&nbsp;");
                result.Append("<a href=\"/user/register.aspx\">免费注册</a>&nbsp;|&nbsp;");
            }
            else
            {
                result.Append("<a href=\"/my/order.aspx\">" + HttpUtility.HtmlEncode(basePage.webSession.LoginName) + "</a>&nbsp;|&nbsp;");
                result.Append("<a href=\"/user/logout.aspx\">退出</a>&nbsp;|&nbsp;");
            }
            // The order, user centre and help links are shown for every visitor, whatever the
            // login state.
            result.Append("<a href=\"/my/order.aspx\">我的订单</a>&nbsp;|&nbsp;");
            result.Append("<a href=\"/my/order.aspx\">用户中心</a>&nbsp;|&nbsp;");
            result.Append("<a  href=\"/help.aspx\">帮助</a>");
            result.Append("<a id=\"fw_fav\" href=\"javascript:void(0);\">收藏本站</a>");
            result.Append("</div>");
            result.Append("</div>");
            result.Append("</div>");
            result.Append("<div id=\"fw_head\">");
            result.Append("<div class=\"center\">");
            result.Append("<a id=\"fw_log\" href=\"/\"><img width=\"200\" height=\"95\" src=\"/images/logo.jpg?v1\"/></a>");
            result.Append("<div id=\"fw_search\">");
            result.Append("<form class=\"fw_search-form\" action=\"/search\" method=\"get\">");
            // keyWord is inserted without further encoding here, because GetKeyWord() has already
            // attribute-encoded the user-supplied value.
            result.Append("<input id=\"txt_search\" value=\"" + keyWord + "\" name=\"keyword\" type=\"text\" /><button id=\"btn_search\"  type=\"submit\">搜索</button>");
            result.Append("</form>");
            // Hot keywords come from the CMS list under this key; in review mode unpublished items
            // are requested as well.
            string keyWordHref = GetKeyWord("COMMON_KEYOWRD", basePage.IsReview);
            result.Append(keyWordHref);
            result.Append("</div>");
            result.Append("<div id=\"fw_hotline\">");
            result.Append("<img width=\"132\" height=\"70\" src=\"/images/phone.jpg?v1\" />");
            result.Append("</div>");
            result.Append("<div class=\"rotate-con\">");
            // GetHotSale returns an empty string when the list is null or empty, which leaves the
            // carousel container empty.
            result.Append(GetHotSale("INDEX_HOTSALE", basePage.IsReview));
            result.Append("</div>");
            result.Append("</div>");
            result.Append("</div>");
            result.Append("<p id=\"top_line\"></p>");
            result.Append("<div  class=\"center\" id=\"fw_nav\">");

            // The category drop-down is usually served from the local cache; see GetCategories.
            string categories = GetCategories(basePage.IsReview);
            result.Append(categories);
            result.Append("<ul id=\"navs\">");
            
            
            // The first entry always carries the muen_hover class; the other navigation links have
            // ids that client script can use.
            result.Append("<li><a class=\"muen_hover\" href=\"/\">首页</a></li>");
            result.Append("<li><a id=\"nav_2\" href=\"/products/2-n-n-n-n-n-n-n-n-p1.html\">养生饮食</a></li>");
            result.Append("<li><a id=\"nav_3\" href=\"/products/3-n-n-n-n-n-n-n-n-p1.html\">地方美食</a></li>");
            result.Append("<li><a id=\"nav_1\" href=\"/products/1-n-n-n-n-n-n-n-n-p1.html\">郊游美食</a></li>");
            result.Append("<li><a id=\"nav_0\" href=\"/lingshi.html\">办公零食</a></li>");
            result.Append("<li><a id=\"nav_4\" href=\"/products/4-n-n-n-n-n-n-n-n-p1.html\">办公茶歇</a></li>");
            result.Append("<li><a id=\"nav_5\" href=\"/products/5-n-n-n-n-n-n-n-n-p1.html\">机关福利</a></li>");
            result.Append("</ul>");
            // cartCount is filled by GetMiniCart and has to be read after that call, because the
            // count shown in the cart link depends on it.
            int cartCount;
            // Rendering the header can change the cart: GetMiniCart removes group-product rows
            // whose product can no longer be found.
            string miniCart = GetMiniCart(basePage, out cartCount);
            result.Append("<ul id=\"nav_cart\">");
            result.Append("<li class=\"cart_num\">");
            result.Append("<a href=\"/order/my_cart.aspx\">购物车" + cartCount + "件</a>");
            result.Append("<div id=\"cart_top\">");
            result.Append(miniCart);
            result.Append("</div>");
            result.Append("</li>");
            result.Append("<li class=\"cart_pay\">");
            result.Append("<a href=\"/order/my_cart.aspx\">去结算</a>");
            result.Append("</li>");
            result.Append("</ul>");
            result.Append("</div>");
            // Appends the body markup after the head that SetPageHead already placed in the
            // Literal.
            lt.Text = lt.Text + result.ToString();
        }

        /// <summary>
        /// Minimal footer: only the external script block and the closing &lt;/body&gt;, meant to
        /// pair with SetEmptyHeader.
        /// </summary>
        public static void SetEmptyFooter(Literal lt, PageBase basePage)
        {
            StringBuilder footer = new StringBuilder();
            footer.Append("<script type=\"text/javascript\">");
            footer.Append("var _bdhmProtocol = ((\"https:\" == document.location.protocol) ? \" https://\" : \" http://\");");
            footer.Append("document.write(unescape(\"%3Cscript src='\" + _bdhmProtocol + \"hm.baidu.com/h.js%3FYOUR_BAIDU_TONGJI_ID' type='text/javascript'%3E%3C/script%3E\"));");
            footer.Append("</script>");
            lt.Text = lt.Text + footer.ToString();
            // The closing body tag is appended after the script, so the script block stays inside
            // the body.
            lt.Text = lt.Text + "</body>";
        }

        /// <summary>
        /// Emits only the head block and the opening &lt;body&gt;, with no top bar, search or
        /// navigation.
        /// </summary>
        public static void SetEmptyHeader(Literal lt, PageBase basePage)
        {
            SetPageHead(lt, basePage);
        }

        /// <summary>
        /// Builds the mini-cart dropdown HTML and returns the total quantity through totalCount.
        /// Rows whose product cannot be resolved are skipped, so the count and amount cover only
        /// the rows that are rendered. Example: rows of 2 × 9.50 and 1 × 3.00 give totalCount 3 and
        /// a total of ￥22.00.
        /// </summary>
        public static string GetMiniCart(PageBase basePage, out int totalCount)
        {
            // Cart rows are loaded through the session; column names used below are COUNT,
            // ITEM_ID, CART_ITEM_TYPE, ITEM_VALUE and DISCOUNT_ID.
            DataTable cartData = RALDATIA.User.ShopCartV2.GetShopCart(basePage.webSession);
            decimal result = new decimal();
            // totalCount is set before the early return, so callers always get 0 for an empty or
            // missing cart.
            totalCount = 0;
            // A null table and a table with no rows are treated the same way: the caller gets a
            // plain empty-cart message and no totals block.
            if ((cartData == null) || (cartData.Rows.Count == 0))
            {
                return "您的购物车暂无商品！";
            }
            StringBuilder miniCard = new StringBuilder();
            for (int i = 0; i < cartData.Rows.Count; i++)
            {
                // These casts unbox the column values, so COUNT must hold an Int32 and ITEM_ID a
                // string; any other stored type throws InvalidCastException.
                int count = (int)cartData.Rows[i]["COUNT"];
                string itemId = (string)cartData.Rows[i]["ITEM_ID"];
                string productName = string.Empty;
                string productUrl = string.Empty;
                string img = string.Empty;
                decimal price = new decimal();
                string cartItemId = string.Empty;
                // Group-product rows are priced from the group product's special price. Every
                // other row type is priced from the product's promotion price.
                if (((ShoppingCartType)cartData.Rows[i]["CART_ITEM_TYPE"]) == ShoppingCartType.ProductGroup)
                {
                    string itemValue = (string)cartData.Rows[i]["ITEM_VALUE"];
                    string discountId = cartData.Rows[i]["DISCOUNT_ID"].ToString();
                    // A group product is looked up by the row's discount ID and item value, not by
                    // ITEM_ID.
                    ProductVariant product = GroupProductOp.GetGroupProduct(discountId, itemValue);
                    // A group row whose product is gone is deleted from the stored cart and left
                    // out of the totals, so it does not appear again on later requests.
                    if (product == null)
                    {
                        RALDATIA.User.ShopCartV2.DeleteShopCartItem(basePage.webSession, itemId);
                        continue;
                    }
                    // SpecialPrice is nullable and read with .Value, so a group product without a
                    // special price throws here.
                    result += ((decimal)count) * product.SpecialPrice.Value;
                    totalCount += count;
                    productName = product.ProductName;
                    price = product.SpecialPrice.Value;
                    productUrl = product.ProductUrl;
                    cartItemId = itemId;
                }
                else
                {
                    ProductInfo productInfo = Business.Product.GetProductFromCache(itemId, true);
                    // A missing regular product is skipped but, unlike a missing group product,
                    // its row stays in the cart.
                    if (productInfo == null)
                    {
                        continue;
                    }
                    // The unit price is taken from index 1 of the returned list and unboxed as a
                    // decimal, so that element must be a boxed decimal.
                    ArrayList promotionPrice = Promotion.GetPromotionPrice(productInfo);
                    price = (decimal)promotionPrice[1];
                    result += ((decimal)count) * price;
                    totalCount += count;
                    productUrl = productInfo.ProdUrl;
                    // Only regular products get an image; group rows keep img empty, and the image
                    // tag is then left out below.
                    img = productInfo.GetImage(0, 4);
                    cartItemId = productInfo.ProductID;
                    productName = productInfo.ProductName;
                }
                miniCard.Append("<dl class=\"cart_item\">");
                miniCard.Append("<dt class=\"p-img\">");
                miniCard.Append("<a target=\"_blank\" href=\"" + productUrl + "\">");
                if (!string.IsNullOrEmpty(img))
                {
                    miniCard.Append("<img src=\"" + img + "\">");
                }
                miniCard.Append("</a>");
                miniCard.Append("</dt>");
                miniCard.Append("<dd class=\"p-name\">");
                miniCard.Append("<a href=\"" + productUrl + "\">" + productName + "</a>");
                miniCard.Append("</dd>");
                miniCard.Append("<dd class=\"extra\">");
                // The unit price is formatted with two decimals ("f2"), e.g. 9.5 becomes 9.50. The
                // delete link's id is the cart row's ITEM_ID so client script can tell which row
                // to remove.
                miniCard.Append("<strong>￥" + price.ToString("f2") + "×" + count + "</strong><br><a href=\"#none\" class=\"DeleteProduct\" id=\"" + itemId + "\">删除</a>");
                miniCard.Append("</dd>");
                miniCard.Append("</dl>");
            }
            // The totals line appears only when the cart had rows. It can still read 0 items if
            // every row was skipped.
            miniCard.Append("<div class=\"total\">共<strong>" + totalCount + "</strong>件商品&nbsp;&nbsp;&nbsp;金额总计：<strong>￥" + result.ToString("f2") + "</strong></div>");
            miniCard.Append("<p class=\"cart_pay2\"><a id=\"btn_pay\" href=\"/order/my_cart.aspx\">去结算</a></p>");
            return miniCard.ToString();
        }

        /// <summary>
        /// Appends a version query parameter to an asset URL so a changed WebCfg.CssVersion yields
        /// new URLs for both stylesheets and scripts. Example: "/css/a.css" becomes
        /// "/css/a.css?ver=V", and "/x.js?t=1" becomes "/x.js?t=1&amp;ver=V".
        /// </summary>
        private static string GetSourceVersion(string sourceFile)
        {
            // A null path is returned as null rather than given a version.
            if (sourceFile == null)
            {
                return sourceFile;
            }
            // An existing '?' means the URL already has a query string, so the version is joined
            // with '&' instead.
            if (sourceFile.IndexOf('?') >= 0)
            {
                return sourceFile + "&ver=" + WebCfg.CssVersion;
            }
            return sourceFile + "?ver=" + WebCfg.CssVersion;
        }
        
        /// <summary>
        /// Renders the hot-sale carousel: previous and next controls followed by one linked image
        /// per CMS item.
        /// </summary>
        private static string GetHotSale(string cmsID, bool isReview)
        {
            List<CmsItem> list = RALDATIA.User.Cms.GetCmsList(cmsID, isReview);
            StringBuilder builder = new StringBuilder();
            // The controls and list are emitted only when there is at least one item; otherwise
            // the result is an empty string.
            if ((list != null) && (list.Count > 0))
            {
                builder.Append("<a href=\"javascript:void(0);\"  class=\"rotate-prev\"></a>");
                builder.Append("<a href=\"javascript:void(0);\" class=\"rotate-next\"></a>");
                builder.Append("<div id=\"rotate_list\"class=\"rotate-list\">");
                builder.Append("<ul class=\"rotate-list-con\">");
                for (int i = 0; i < list.Count; i++)
                {
                    // Each item's description becomes the link title, and every image is given
                    // fixed dimensions of 180 by 87.
                    builder.Append("<li><a target=\"_blank\" title=\"" + list[i].Desciption + "\" href=\"" + list[i].Href + "\"><img width=\"180\" height=\"87\"  src=\"" + list[i].ImgUrl + "\"/></a></li>");
                }
                builder.Append("</ul>");
                builder.Append("</div>");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Builds the hot-search keyword line from a CMS list, separating the links with " | ".
        /// </summary>
        protected static string GetKeyWord(string key, bool isReview)
        {
            // The value 5 is passed through to the CMS lookup as given, while the display cap of 7
            // below is applied separately in this method.
            List<CmsItem> cmsItems = Business.UserCms.GetCmsItemList(key, isReview, 5);
            if (cmsItems == null)
            {
                // A null list yields no markup at all, while an empty list still yields the label
                // paragraph with no links.
                return string.Empty;
            }
            else
            {

                // At most seven keywords are shown. Example: 10 items gives iCount 7, and 3 items
                // gives 3.
                int iCount = cmsItems.Count > 7 ? 7 : cmsItems.Count;
                StringBuilder result = new StringBuilder();
                result.Append("<p>热门搜索：");
                for (int i = 0; i < iCount; i++)
                { 
                    result.Append("<a");
                    // A keyword with a color value gets an inline color style; one without keeps
                    // the default styling.
                    if (!string.IsNullOrEmpty(cmsItems[i].Color))
                    {
                        result.Append(" style=\"color:" + cmsItems[i].Color + "\"");
                    }
                    result.Append(" href=\"" + cmsItems[i].Href + "\">" + cmsItems[i].Desciption + "</a>");
                    // The separator is written after every link except the last, so 3 keywords
                    // produce "a | b | c".
                    if (i < iCount - 1)
                    {
                        result.Append("&nbsp;|&nbsp");
                    }
                }
                result.Append("</p>");
                return result.ToString();
            }
        }

        /// <summary>
        /// Returns the search box value for the current request, taken from the keyword query
        /// parameter.
        /// </summary>
        private static string GetKeyWord()
        {
            string keyWord = HttpContext.Current.Request.QueryString["keyword"];
            // A missing or empty keyword, or the literal "n", falls back to a fixed default search
            // term.
            if (string.IsNullOrEmpty(keyWord) || keyWord == "n")
            {
                keyWord = "饮料";
            }
            else
            {
                // The user-supplied value is attribute-encoded because callers insert it directly
                // into an HTML value attribute.
                keyWord = HttpUtility.HtmlAttributeEncode(keyWord);
            }
            return keyWord;
        }

        /// <summary>
        /// Returns CMS content wrapped in a centered div with a light background, or null when that
        /// content is empty.
        /// </summary>
        private static string GetTopCms()
        {
            // The content is fetched by the numeric ID 62 and inserted without encoding, so it is
            // taken as HTML.
            string content = Business.Cms.GetCmsContent(62);
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            else
            {
                StringBuilder result = new StringBuilder();
                result.Append("<div style=\"background-color: #FBFBFB;text-align:center\">");
                result.Append(content);
                result.Append("</div>");
                return result.ToString();
            }
            
        }
        /// <summary>
        /// 页面头部Head设置。
        /// </summary>
        /// <param name="lt">Literal控件对象。</param>
        /// <param name="basePage">页面基类</param>
        public static void SetPageHeadV2(Literal lt, PageBase basePage)
        {
            // Differs from SetCommonHeader in two ways: it inserts the optional top CMS banner
            // under the top bar, and it stops after the top line, with no category menu,
            // navigation or mini cart.
            SetPageHead(lt, basePage);
            string keyWord = GetKeyWord();
            StringBuilder result = new StringBuilder();
            result.Append("<div id=\"fw_top\">");
            result.Append("<div class=\"center\">");
            // The login-dependent top bar matches SetCommonHeader's markup, so a change to one
            // needs the same change in the other.
            if (basePage.webSession.UserID <= 0)
            {
                result.Append("<div id=\"fw_welcome\">您好，欢迎光临大嘴福蛙食品网！</div>");
            }
            else
            {
                result.Append("<div id=\"fw_welcome\">您好，" + HttpUtility.HtmlEncode(basePage.webSession.LoginName) + ",欢迎光临大嘴福蛙食品网！</div>");
            }
            result.Append("<div id=\"fw_tool\">");
            if (basePage.webSession.UserID <= 0)
            {
                result.Append("<a href=\"/user/login.aspx\">登录</a>&nbsp;|&nbsp;");
                result.Append("<a href=\"/user/register.aspx\">免费注册</a>&nbsp;|&nbsp;");
            }
            else
            {
                result.Append("<a href=\"/my/order.aspx\">" + HttpUtility.HtmlEncode(basePage.webSession.LoginName) + "</a>&nbsp;|&nbsp;");
                result.Append("<a href=\"/user/logout.aspx\">退出</a>&nbsp;|&nbsp;");
            }
            result.Append("<a href=\"/my/order.aspx\">我的订单</a>&nbsp;|&nbsp;");
            result.Append("<a href=\"/my/order.aspx\">用户中心</a>&nbsp;|&nbsp;");
            result.Append("<a  href=\"/help.aspx\">帮助</a>");
            result.Append("<a id=\"fw_fav\" href=\"javascript:void(0);\">收藏本站</a>");
            result.Append("</div>");
            result.Append("</div>");
            result.Append("</div>");

            #region get top cms
            // The banner sits between the top bar and the logo area, and it is left out entirely
            // when GetTopCms returns null.
            string topCMS = GetTopCms();
            if (topCMS !=null)
            {
                result.Append(topCMS);
            }
            #endregion
            result.Append("<div id=\"fw_head\">");
            result.Append("<div class=\"center\">");
            result.Append("<a id=\"fw_log\" href=\"/\"><img width=\"200\" height=\"95\" src=\"/images/logo.jpg?v1\"/></a>");
            result.Append("<div id=\"fw_search\">");
            result.Append("<form class=\"fw_search-form\" action=\"/search\" method=\"get\">");
            result.Append("<input id=\"txt_search\" value=\"" + keyWord + "\" name=\"keyword\" type=\"text\" /><button id=\"btn_search\"  type=\"submit\">搜索</button>");
            result.Append("</form>");
            string keyWordHref = GetKeyWord("COMMON_KEYOWRD", basePage.IsReview);
            result.Append(keyWordHref);
            result.Append("</div>");
            result.Append("<div id=\"fw_hotline\">");
            result.Append("<img width=\"132\" height=\"70\" src=\"/images/phone.jpg?v1\" />");
            result.Append("</div>");
            result.Append("<div class=\"rotate-con\">");
            result.Append(GetHotSale("INDEX_HOTSALE", basePage.IsReview));
            result.Append("</div>");
            result.Append("</div>");
            result.Append("</div>");
            result.Append("<p id=\"top_line\"></p>");
            // Appends after the head markup written by SetPageHead at the start of this method.
            lt.Text = lt.Text + result.ToString();
        }

        /// <summary>
        /// Same head markup and asset order as SetPageHead, except that it loads fw_v2.js instead
        /// of fw.js.
        /// </summary>
        private static void SetBaseHeadV2(Literal lt, PageBase basePage)
        {
            StringBuilder head = new StringBuilder();
            head.Append("<head>");
            head.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n");
            head.Append("<meta http-equiv=\"Content-Language\" content=\"zh-CN\" />\n");
            // Title, keywords and description are inserted as given by the page, with no encoding
            // here.
            head.Append("<title>" + basePage.PageTitle + "</title>\n");
            head.Append("<meta name=\"Keywords\" content=\"" + basePage.PageKeywords + "\" />");
            head.Append("<meta name=\"Description\" content=\"" + basePage.PageDesc + "\" />\n");
            head.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + GetSourceVersion("/css/fwui_v2.css") + "\" type=\"text/css\" />\n");
            // The page's CssFiles and JsFiles arrays are read through Length, so both must be
            // non-null; use empty arrays when there is nothing to add.
            for (int i = 0; i < basePage.CssFiles.Length; i++)
            {
                string cssFile = GetSourceVersion(basePage.CssFiles[i]);
                head.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + cssFile + "\" type=\"text/css\" />\n");
            }
            head.Append("<script type=\"text/javascript\" src=\"" + GetSourceVersion("/js/jquery-1.4.1.min.js") + "\"></script>\n");
            // This script loads after jQuery and before the page's own scripts, so those scripts
            // can depend on both.
            head.Append("<script type=\"text/javascript\" src=\"" + GetSourceVersion("/js/fw_v2.js") + "\"></script>\n");
            for (int i = 0; i < basePage.JsFiles.Length; i++)
            {
                string jsFile = GetSourceVersion(basePage.JsFiles[i]);
                head.Append("<script type=\"text/javascript\" src=\"" + jsFile + "\"></script>\n");
            }
            // A null InitJsScript produces no inline block. The script's text is emitted as given,
            // after every external script.
            if (basePage.InitJsScript != null)
            {
                head.Append("<script type=\"text/javascript\">\n");
                head.Append(basePage.InitJsScript);
                head.Append("</script>\n");
            }
            head.Append("</head>\n");
            // The opening body tag is written here, so every later append lands inside the body
            // and a footer must close it.
            head.Append("<body>");
            lt.Text = lt.Text + head.ToString();
        }

        /// <summary>
        /// 页面头部Head设置。
        /// </summary>
        /// <param name="lt">Literal控件对象。</param>
        /// <param name="basePage">页面基类</param>
        private static void SetPageHead(Literal lt, PageBase basePage)
        {
            #region head code

            // Asset order matters because browsers run these script tags in sequence: the shared
            // stylesheet, then the page's stylesheets, then jQuery, fw.js, the page's scripts and
            // finally the inline init script.
            StringBuilder head = new StringBuilder();
            head.Append("<head>");
            head.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n");
            head.Append("<meta http-equiv=\"Content-Language\" content=\"zh-CN\" />\n");
            head.Append("<title>" + basePage.PageTitle + "</title>\n");
            head.Append("<meta name=\"Keywords\" content=\"" + basePage.PageKeywords + "\" />");
            head.Append("<meta name=\"Description\" content=\"" + basePage.PageDesc + "\" />\n");
            // Every stylesheet and script URL passes through GetSourceVersion, so each one carries
            // the current version parameter.
            head.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + GetSourceVersion("/css/fwui_v2.css") + "\" type=\"text/css\" />\n");
            for (int i = 0; i < basePage.CssFiles.Length; i++)
            {
                string cssFile = GetSourceVersion(basePage.CssFiles[i]);
                head.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + cssFile + "\" type=\"text/css\" />\n");
            }
            head.Append("<script type=\"text/javascript\" src=\"" + GetSourceVersion("/js/jquery-1.4.1.min.js") + "\"></script>\n");
            head.Append("<script type=\"text/javascript\" src=\"" + GetSourceVersion("/js/fw.js") + "\"></script>\n");
            // Page-specific scripts follow jQuery and fw.js, so they can use either when they run.
            for (int i = 0; i < basePage.JsFiles.Length; i++)
            {
                string jsFile = GetSourceVersion(basePage.JsFiles[i]);
                head.Append("<script type=\"text/javascript\" src=\"" + jsFile + "\"></script>\n");
            }
            // The inline script comes last in the head, after all external scripts, so it can call
            // into any of them.
            if (basePage.InitJsScript != null)
            {
                head.Append("<script type=\"text/javascript\">\n");
                head.Append(basePage.InitJsScript);
                head.Append("</script>\n");
            }
            head.Append("</head>\n");
            head.Append("<body>");
            #endregion

            // Appends to the Literal, so the head is added after any text already present; callers
            // write it first.
            lt.Text = lt.Text + head.ToString();
        }
        /// <summary>
        /// Renders the group-buy header: its own head block, a top bar with login links, logo,
        /// share links, subscription box and a three-tab navigation whose current tab is marked
        /// with the sel class.
        /// </summary>
        public static void SetTuanHeader(Literal lt, PageBase basePage)
        {
            // The head is built inline instead of through SetPageHead, because it uses the
            // group-buy stylesheet and leaves out fw.js.
            StringBuilder head = new StringBuilder();
            #region head code
            head.Append("<head>");
            head.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n");
            head.Append("<meta http-equiv=\"Content-Language\" content=\"zh-CN\" />\n");
            head.Append("<title>" + basePage.PageTitle + "</title>\n");
            head.Append("<meta name=\"Keywords\" content=\"" + basePage.PageKeywords + "\" />");
            head.Append("<meta name=\"Description\" content=\"" + basePage.PageDesc + "\" />\n");
            head.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + GetSourceVersion("/tuan/css/public.css") + "\" type=\"text/css\" />\n");
            for (int i = 0; i < basePage.CssFiles.Length; i++)
            {
                string cssFile = GetSourceVersion(basePage.CssFiles[i]);
                head.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + cssFile + "\" type=\"text/css\" />\n");
            }
            // Only jQuery is loaded before the page's own scripts; no site-wide script follows it
            // here.
            head.Append("<script type=\"text/javascript\" src=\"" + GetSourceVersion("/js/jquery-1.4.1.min.js") + "\"></script>\n");
            for (int i = 0; i < basePage.JsFiles.Length; i++)
            {
                string jsFile = GetSourceVersion(basePage.JsFiles[i]);
                head.Append("<script type=\"text/javascript\" src=\"" + jsFile + "\"></script>\n");
            }
            if (basePage.InitJsScript != null)
            {
                head.Append("<script type=\"text/javascript\">\n");
                head.Append(basePage.InitJsScript);
                head.Append("</script>\n");
            }
            head.Append("</head>\n");
            head.Append("<body>");
            #endregion
            // html refers to the same builder as head, so the body markup continues directly after
            // the opening body tag.
            StringBuilder html = head;
            html.Append("<div class=\"t-top\">");
            html.Append("<div class=\"t-wrap\">");
            html.Append("<p class=\"top-fw\">");
            html.Append("<a href=\"/\" title=\"返回福蛙食品网\">返回福蛙食品网</a>");
            html.Append("</p>");
            html.Append("<p class=\"t-login\">");
            // Signed-in users see their encoded name and a logout link; anonymous visitors get
            // login and register links.
            if (basePage.webSession.UserID > 0)
            {
                html.Append("<span>您好，<a href=\"/my/order.aspx\">" + HttpUtility.HtmlEncode(basePage.webSession.LoginName) + "</a>&nbsp;欢迎光临福蛙团购</span>");
                html.Append("<a href=\"/user/logout.aspx\">退出</a>");
            }
            else
            {
                html.Append("<span>您好，<a href=\"/my/order.aspx\">" + HttpUtility.HtmlEncode(basePage.webSession.LoginName) + "</a>欢迎光临福蛙团购</span>");
                html.Append("<a href=\"/user/login.aspx\">登录</a><span>|</span><a href=\"/user/register.aspx\">注册</a>");
            }
            html.Append("</p>");
            html.Append("<p class=\"t-help\">");

            html.Append("<a href=\"javascript:void(0)\" id=\"t_favorite\">收藏</a>&nbsp;&nbsp;|&nbsp;&nbsp;<a href=\"/tuan/help.aspx\">帮助中心</a>");
            html.Append("</p>");
            html.Append("</div>");
            html.Append("</div>");
            html.Append("<div class=\" t-wrap t-head\">");
            html.Append("<a href=\"/\" id=\"t-logo\"><img src=\"/tuan/images/tuan_logo.jpg\" alt=\"福蛙团购\"/></a>");
            html.Append("<div class=\"t-share-con\">");
            html.Append("<p class=\"t-share\">");
            html.Append("分享到：");
            // Each share link is built from the same page URL, text and logo path and differs only
            // in the first argument, which selects the share target.
            string sinaUrl = RALDATIA.User.Share.GetShareUrl("sina", "http://www.shop.example/tuan/", "福蛙食品团购，精采无限！", "/tuan/images/tuan_logo.jpg");
            string tqqUrl = RALDATIA.User.Share.GetShareUrl("tqq", "http://www.shop.example/tuan/", "福蛙食品团购，精采无限！", "/tuan/images/tuan_logo.jpg");
            string kaixinUrl = RALDATIA.User.Share.GetShareUrl("kaixin", "http://www.shop.example/tuan/", "福蛙食品团购，精采无限！", "/tuan/images/tuan_logo.jpg");
            string renrenUrl = RALDATIA.User.Share.GetShareUrl("renren", "http://www.shop.example/tuan/", "福蛙食品团购，精采无限！", "/tuan/images/tuan_logo.jpg");
            html.Append("<a class=\"share-ico tsina\" target=\"_blank\" href=\"" + sinaUrl + "\">新浪微博</a>");
            html.Append("<a class=\"share-ico tqq\" target=\"_blank\" href=\"" + tqqUrl + "\">腾讯微博</a>");
            html.Append("<a class=\"share-ico renren\" target=\"_blank\" href=\"" + renrenUrl + "\">人人网</a>");
            html.Append("<a class=\"share-ico kaixin\" target=\"_blank\" href=\"" + kaixinUrl + "\">开心网</a>");
            html.Append("</p>");

            html.Append("<p class=\"t-tip\">");
            html.Append("福蛙团购&mdash;&mdash;精品天天有，<em>团购更优惠</em>");
            html.Append("</p>");
            html.Append("</div>");
            html.Append("<div class=\"t-subscribe-con\">");
            html.Append("<p class=\"t-subscribe\">");
            html.Append("<input tip=\"输入Email订阅每日团购信息\" value=\"输入Email订阅每日团购信息\" id=\"txtEmail\"/>");
            html.Append("<button onclick=\"Subscribe()\" id=\"btn_sub\">订阅</button>");
            html.Append("</p>");
            html.Append("<div class=\"clear\"></div>");
            html.Append("<p style=\"float:right\" class=\"t-tel\"><img src=\"/tuan/images/tuan_tel2.gif\"/></p>");
            html.Append("</div>");
            html.Append("</div>");
            html.Append("<div class=\"tuan-nav\">");
            html.Append("<div class=\"t-wrap\">");
            html.Append("<ul class=\"nav-list\">");
            // All three tabs start unselected, and at most one is replaced below according to the
            // page's PageID.
            string pNow = "<li><a href=\"/tuan/index.aspx\">今日团购</a></li>";
            string pHistory = "<li><a href=\"/tuan/history.aspx\">往期团购</a></li>";
            string pMy = "<li><a href=\"/order/tuan_cart.aspx\">我的团购</a></li>";
            if (basePage.PageID == PageType.TuanNow)
            {
                pNow = "<li><a href=\"/tuan/index.aspx\" class=\"sel\">今日团购</a></li>";
            }
            else if (basePage.PageID == PageType.TuanHistory)
            {
                pHistory = "<li><a href=\"/tuan/history.aspx\" class=\"sel\">往期团购</a></li>";
            }
            else if (basePage.PageID == PageType.TuanMy)
            {
                // When the current page is TuanMy, that tab also changes its link target, to the
                // tuan order page, besides getting the sel class.
                pMy = "<li><a href=\"/my/tuanorder.aspx\" class=\"sel\">我的团购</a></li>";
            }
            html.Append(pNow);
            html.Append(pHistory);
            html.Append(pMy);
            html.Append("</ul>");
            html.Append("</div>");
            html.Append("</div>");
            // Head and body markup are appended together in a single step, since both were built
            // in the same builder.
            lt.Text = lt.Text + html.ToString();
            return;
        }

        /// <summary>
        /// Builds the category drop-down from six CMS menus and caches the HTML locally under a
        /// fixed name with 25 passed to SetLocalCache. Review mode neither reads nor writes that
        /// entry, so drafts are never cached and reviewers always see them.
        /// </summary>
        protected static string GetCategories(bool isReview)
        {
            // Review mode skips reading the cached copy, and an empty cached string counts as a
            // miss because of the IsNullOrEmpty check.
            string cacheName = "FW_COMMENT_EMNU_SORT";
            string result = isReview ? null : LocalCache.GetLocalCache<string>(cacheName);
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
            // The six CMS menus are fetched before any markup is built. Each one is then placed
            // under its own fixed heading and quick links, in the same order.
            string menuHtml_xx = GetMenuItem("MENU_XX", isReview); //休闲
            string menuHtml_bj = GetMenuItem("MENU_BJ", isReview); //保健
            string menuHtml_ct = GetMenuItem("MENU_CT", isReview); //冲调
            string menuHtml_ly = GetMenuItem("MENU_LY", isReview); //粮油
            string menuHtml_cf = GetMenuItem("MENU_CF", isReview); //厨房
            string menuHtml_sx = GetMenuItem("MENU_SX", isReview); //生鲜
            
            // Each menu_item pairs a hard-coded heading with quick links and the CMS-driven
            // submenu from GetMenuItem.
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id=\"sort_all\" >");
            sb.Append("<div id=\"sort_menu\"><a href=\"/nav.aspx\">全部商品分类</a></div>");
            sb.Append("<div class=\"sortmenu\">");

            sb.Append("<div class=\"menu_item\">");
            sb.Append("<div class=\"menu_i\"><h2>休闲食品</h2><p class=\"menu_s\"> <a href=\"/products/n-0-0-0-n-n-n-n-n-p1.html\">干果</a> <a href=\"/products/n-0-0-1-n-n-n-n-n-p1.html\">糖果</a></p></div>");
            sb.Append(menuHtml_xx);
            sb.Append("</div>");

            sb.Append("<div class=\"menu_item\">");
            sb.Append("<div class=\"menu_i\"><h2>保健食品</h2><p class=\"menu_s\"> <a href=\"/products/n-0-0-7-n-n-n-n-n-p1.html\">枣</a> <a href=\"/products/n-0-0-0-8-1-n-n-n-p1.html\">核桃</a></p></div>");
            sb.Append(menuHtml_bj);
            sb.Append("</div>");

            sb.Append("<div class=\"menu_item\">");
            sb.Append("<div class=\"menu_i\"><h2>冲调饮品</h2><p class=\"menu_s\"> <a href=\"/products/n-0-2-1-0-n-n-n-n-p1.html\">咖啡</a> <a href=\"/products/n-0-2-1-3-n-n-n-n-p1.html\">豆浆</a></p></div>");
            sb.Append(menuHtml_ct);
            sb.Append("</div>");

            sb.Append("<div class=\"menu_item\">");
            sb.Append("<div class=\"menu_i\"><h2>粮油食品</h2><p class=\"menu_s\"> <a href=\"/products/n-0-3-0-n-n-n-n-n-p1.html\">米面</a> <a href=\"/products/n-0-3-1-n-n-n-n-n-p1.html\">油</a></p></div>");
            sb.Append(menuHtml_ly);
            sb.Append("</div>");

            sb.Append("<div class=\"menu_item\">");
            sb.Append("<div class=\"menu_i\"><h2>厨房调料</h2><p class=\"menu_s\"> <a href=\"/products/n-0-4-0-n-n-n-n-n-p1.html\">调味品</a></p></div>");
            sb.Append(menuHtml_cf);
            sb.Append("</div>");
            
            sb.Append("<div class=\"menu_item\">");
            sb.Append("<div class=\"menu_i\"><h2>生鲜日配</h2><p class=\"menu_s\"> <a href=\"/products/n-1-n-n-n-n-n-n-n-p1.html\">水果</a><a href=\"/products/n-1-2-n-n-n-n-n-n-p1.html\">鲜肉</a></p></div>");
            sb.Append(menuHtml_sx);
            sb.Append("</div>");

            sb.Append("</div>");
            sb.Append("</div>");
            result = sb.ToString();
            // 25 is passed to SetLocalCache as given; outside review mode the next call reads this
            // entry instead of repeating the CMS lookups.
            if (!isReview) LocalCache.SetLocalCache(cacheName, result, 25);
            return sb.ToString();
       }

        /// <summary>
        /// Renders one category's submenu: each CMS item becomes a heading link, followed by the
        /// links of its own sub-list.
        /// </summary>
        protected static string GetMenuItem(string cmsID, bool isReview)
        {
            List<CmsItem> cmsItems = RALDATIA.User.Cms.GetCmsList(cmsID, isReview);
            // A null list gives an empty string, while an empty list still gives an empty menu_c
            // container.
            if (cmsItems == null) return "";

            StringBuilder sb = new StringBuilder();
            sb.Append("<div class=\"menu_c\">");
            for (int i = 0; i < cmsItems.Count; i++)
            {
                sb.Append("<dl>");
                sb.Append("<dt><a href=\"" + cmsItems[i].Href + "\">" + cmsItems[i].Desciption + "</a></dt>");
                sb.Append("<dd>");
                // The sub-list key joins the parent key and item ID with an underscore; for
                // example, item 3 under MENU_XX is looked up as MENU_XX_3.
                string subItemID = cmsID + "_" + cmsItems[i].ItemID;
                // One extra CMS lookup runs for each top-level item. A missing sub-list leaves
                // that item's dd element empty.
                List<CmsItem> cmsSubItems = RALDATIA.User.Cms.GetCmsList(subItemID, isReview);
                if (cmsSubItems != null)
                {
                    for (int j = 0; j < cmsSubItems.Count; j++)
                    {
                        sb.Append("<a href=\"" + cmsSubItems[j].Href + "\">" + cmsSubItems[j].Desciption + "</a>");
                    }

                }
                sb.Append("</dd>");
                sb.Append("</dl>");
            }
            // The links are built with no encoding, so CMS descriptions and hrefs are emitted as
            // HTML exactly as stored.
            sb.Append("</div>");
            
            return sb.ToString();

        
        }
    }
}
