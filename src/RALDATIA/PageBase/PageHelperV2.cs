/*
 * Builds the site's shared page frame as raw HTML strings and writes it into Literal controls.
 * SetCommonHeader first emits the document head and the opening body tag through SetPageHead. It
 * then adds the top bar, search box, hot words, hot-sale carousel, category menu and mini cart.
 * SetCommonFooter emits the help links, footer text, a third-party statistics script and the
 * closing body tag. Content comes from CMS lists, the session cart and product lookups, with
 * isReview passed to every CMS call. The header appends to its Literal while the footer overwrites
 * its own, so the two need separate controls.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RALDATIA.Business;
using RALDATIA.Common;
using RALDATIA.Model;
using RALDATIA.User;

namespace RALDATIA.PageBase
{
    /// <summary>
    /// PageHelper 的摘要说明
    /// </summary>
    public class PageHelperV2
    {

        public PageHelperV2()
        {
        }

        /// <summary>
        /// 输出页面的head部分
        /// </summary>
        /// <param name="lt"></param>
        /// <param name="basePage"></param>
        private static void SetPageHead(Literal lt, PageBase basePage)
        {
            // The head is built in this order: charset and language meta, title, keywords,
            // description, shared stylesheet, page stylesheets, jQuery, shared script, page
            // scripts, then the inline init script. Later stylesheets override earlier ones, and
            // later scripts can use what earlier ones defined, so the order matters.
            var sb = new System.Text.StringBuilder();
            sb.Append("<head>");
            sb.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n");
            sb.Append("<meta http-equiv=\"Content-Language\" content=\"zh-CN\" />\n");
            sb.Append("<title>" + basePage.PageTitle + "</title>\n");
            sb.Append("<meta name=\"Keywords\" content=\"" + basePage.PageKeywords + "\" />");
            sb.Append("<meta name=\"Description\" content=\"" + basePage.PageDesc + "\" />\n");
            sb.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + GetSourceVersion("/css/fw_public.css") + "\" type=\"text/css\" />\n");
            // CssFiles and JsFiles are read through Length, so the page must supply arrays, empty
            // when there is nothing extra.
            for (int i = 0; i < basePage.CssFiles.Length; i++)
            {
                var cssFile = GetSourceVersion(basePage.CssFiles[i]);
                sb.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + cssFile + "\" type=\"text/css\" />\n");
            }
            sb.Append("<script type=\"text/javascript\" src=\"" + GetSourceVersion("/js/jquery-1.6.3.min.js") + "\"></script>\n");
            sb.Append("<script type=\"text/javascript\" src=\"" + GetSourceVersion("/js/fw_public.js") + "\"></script>\n");
            for (int i = 0; i < basePage.JsFiles.Length; i++)
            {
                var jsFile = GetSourceVersion(basePage.JsFiles[i]);
                sb.Append("<script type=\"text/javascript\" src=\"" + jsFile + "\"></script>\n");
            }
            // Only null skips the inline block; an empty string still emits an empty script
            // element.
            if (basePage.InitJsScript != null)
            {
                sb.Append("<script type=\"text/javascript\">\n");
                sb.Append(basePage.InitJsScript);
                sb.Append("</script>\n");
            }
            sb.Append("</head>\n");
            // The body tag is opened here and closed only by SetCommonFooter.
            sb.Append("<body>");
            // Appends, so anything already in the Literal stays before the head.
            lt.Text += sb.ToString();
        }

        /// <summary>
        /// 输出公共头部
        /// </summary>
        /// <param name="lt"></param>
        /// <param name="basePage"></param>
        public static void SetCommonHeader(Literal lt, PageBase basePage)
        {
            // Must run first, so that the header markup below lands after the opening body tag
            // that SetPageHead writes.
            SetPageHead(lt, basePage);
            // Already encoded for an attribute, so it can go straight into value="..." in the
            // search input below.
            var keyword = GetKeyWord();
            var sb = new System.Text.StringBuilder();
            sb.Append("<div id=\"fw_top\">");
            sb.Append("<div id=\"ft_bd\">");
            // A UserID above zero is treated as logged in; zero or less shows the anonymous
            // greeting and the login and register links.
            if (basePage.webSession.UserID > 0)
            {
                // The login name is HTML-encoded before it enters the markup.
                sb.Append("<p id=\"ft_welcome\">您好，" + HttpUtility.HtmlEncode(basePage.webSession.LoginName) + ",欢迎光临大嘴福蛙食品网！</p>");
            }
            else
            {
                sb.Append("<p id=\"ft_welcome\">您好，欢迎光临大嘴福蛙食品网！</p>");
            }
            sb.Append("<ul id=\"ft_menu\">");
            if (basePage.webSession.UserID > 0)
            {
                sb.Append("<li><a href=\"/my/order.aspx\">" + HttpUtility.HtmlEncode(basePage.webSession.LoginName) + "</a></li>");
                sb.Append("<li><a href=\"/user/logout.aspx\">退出</a></li>");
            }
            else
            {
                sb.Append("<li><a href=\"/user/login.aspx\">登录</a></li>");
                sb.Append("<li><a href=\"/user/register.aspx\">免费注册</a></li>");
            }
            sb.Append("<li><a href=\"/my/order.aspx\">我的订单</a></li>");
            sb.Append("<li><a href=\"/my/order.aspx\">用户中心</a></li>");
            sb.Append("<li><a href=\"/help.aspx\">帮助</a> </li>");
            sb.Append("<li class=\"fav\"><a href=\"javascript:void(0);\" id=\"fw_fav\"><i></i>收藏本站</a></li>");
            sb.Append("</ul>");
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div id=\"fw_head\">");
            sb.Append("<div id=\"fh_bd\">");
            sb.Append("<h1>");
            sb.Append("<a href=\"/\" title=\"返回福蛙首页\"><img  src=\"/images/public/logo.gif\"/></a>");
            sb.Append("</h1>");
            sb.Append("<div id=\"fw_search\">");
            sb.Append("<form method=\"get\" action=\"/search\" class=\"fs-form\">");
            sb.Append("<input type=\"text\" name=\"keyword\" value=\"" + keyword + "\" id=\"txt_search\">");
            sb.Append("<button type=\"submit\" id=\"btn_search\">搜索</button>");
            sb.Append("</form>");
            sb.Append("<dl id=\"fh-hotword\">");
            sb.Append("<dt>热门搜索：</dt>");
            sb.Append("<dd>");
            // Hot words come from the COMMON_KEYOWRD CMS list, and GetKeyWord shows at most seven
            // of them.
            var hotWords = GetKeyWord("COMMON_KEYOWRD", basePage.IsReview);
            sb.Append(hotWords);
            sb.Append("</dd>");
            sb.Append("</dl>");
            sb.Append("</div>");
            sb.Append("<div id=\"fh_phone\">");
            sb.Append("<img width=\"132\" height=\"70\" src=\"/images/phone.jpg?v1\">");
            sb.Append("</div>");
            // This is an empty string when the INDEX_HOTSALE list has no items, so the carousel
            // block is then left out entirely.
            var hotSale = GetHotSale("INDEX_HOTSALE", basePage.IsReview);
            sb.Append(hotSale);
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div id=\"fw_nav\">");
            sb.Append("<div id=\"fn_bd\">");
            // Outside review mode this is served from the local cache; see GetCategories.
            var categories = GetCategories(basePage.IsReview);
            sb.Append(categories);
            sb.Append("<div id=\"fn-con\" class=\"clearfix\">");
            sb.Append("<ul id=\"fn-items\" class=\"nav-items\">");
            sb.Append("<li><a href=\"/\">首页</a></li>");
            sb.Append("<li><a href=\"/products/2-n-n-n-n-n-n-n-n-p1.html\">养生饮食</a></li>");
            sb.Append("<li><a href=\"/products/3-n-n-n-n-n-n-n-n-p1.html\">地方美食</a></li>");
            sb.Append("<li><a href=\"/products/1-n-n-n-n-n-n-n-n-p1.html\">郊游美食</a></li>");
            sb.Append("<li><a href=\"/lingshi.html\">办公零食</a></li>");
            sb.Append("<li><a href=\"/products/4-n-n-n-n-n-n-n-n-p1.html\">办公茶歇</a></li>");
            sb.Append("<li><a href=\"/products/5-n-n-n-n-n-n-n-n-p1.html\">机关福利</a></li>");
            sb.Append("</ul>");
            sb.Append("</div>");
            int cartCount;
            // Called before the cart block is written because cartCount, filled through the out
            // parameter, is needed for the badge that precedes the item list.
            var miniCart = GetMiniCart(basePage, out cartCount);
            sb.Append("<div id=\"mycart\">");
            sb.Append("<div id=\"cart-num\" >");
            // cartCount is the summed quantity, not the number of rows: two of one item plus one
            // of another shows 3.
            sb.Append("<a href=\"#\">购物车<span id=\"cart-cnt\" style=\" padding:0 2px;  color:Red;\">" + cartCount + "</span>件</a>");
            sb.Append("<div id=\"cart-list\"  >");
            sb.Append(miniCart);
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div id=\"cart-checkout\"><a  href=\"#\">去结算</a></div>");
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("</div>");
            // Appended after the head in the same Literal.
            lt.Text += sb.ToString();
        }

        /// <summary>
        /// 输出公共底部
        /// </summary>
        /// <param name="lt"></param>
        /// <param name="basePage"></param>
        public static void SetCommonFooter(Literal lt, PageBase basePage)
        {
            // 3 is only the starting capacity; the builder grows as text is appended.
            var sb = new System.Text.StringBuilder(3);
            sb.Append("<div class=\"foot-title\">");
            sb.Append("<div class=\"top\">");
            sb.Append("<a href=\"#\">TOP</a>");
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div class=\"foot-content\">");
            sb.Append("<div class=\"foot-help\">");
            sb.Append("<div class=\"help-list clearfix\">");
            sb.Append("<div class=\"help-div\">");
            sb.Append("<p class=\"help-title title1\"></p>");
            sb.Append("<ul>");
            sb.Append("<li><a href=\"/help/3.html\">购物流程</a></li>");
            sb.Append("<li><a href=\"/help/4.html\">注册新用户</a></li>");
            sb.Append("</ul>");
            sb.Append("</div>");
            sb.Append("<div class=\"help-div\">");
            sb.Append("<p class=\"help-title title2\"></p>");
            sb.Append("<ul>");
            sb.Append("<li><a href=\"/help/5.html\">如何退款</a></li>");
            sb.Append("<li><a href=\"/help/6.html\">支付方式</a></li>");
            sb.Append("<li><a href=\"/help/7.html\">发票制度说明</a></li>");
            sb.Append("</ul>");
            sb.Append("</div>");
            sb.Append("<div class=\"help-div\">");
            sb.Append("<p class=\"help-title title3\"></p>");
            sb.Append("<ul>");
            sb.Append("<li><a href=\"/help/8.html\">配送收费标准</a></li>");
            sb.Append("<li><a href=\"/help/9.html\">订单处理时间</a></li>");
            sb.Append("</ul>");
            sb.Append("</div>");
            sb.Append("<div class=\"help-div\">");
            sb.Append("<p class=\"help-title title4\"></p>");
            sb.Append("<ul>");
            sb.Append("<li><a href=\"/help/10.html\">产品投诉</a></li>");
            sb.Append("<li><a href=\"/help/11.html\">订单跟踪</a></li>");
            sb.Append("<li><a href=\"/help/12.html\">退换货物</a></li>");
            sb.Append("</ul>");
            sb.Append("</div>");
            sb.Append("<div class=\"help-div\" style=\"margin-rigth:0;\">");
            sb.Append("<p class=\"help-title title5\"></p>");
            sb.Append("<p style=\"padding:10px 35px\">");
            sb.Append("<a target=\"_blank\" href=\"/subscription/subscription.aspx\"><img width=\"57\" height=\"70\" src=\"/subscription/images/book_03.jpg\" /></a>");
            sb.Append("<a target=\"_blank\" href=\"/subscription/subscription.aspx\"><img width=\"57\" height=\"70\" style=\"margin-left:5px;\" src=\"/subscription/images/book_01.jpg\" /></a>");
            sb.Append("</p>");
            sb.Append("<p class=\"p-subscription\">");
            sb.Append("<input id=\"fw_subscribe_email\" type=\"text\" onblur=\"if(this.value==''){this.value='请输入您的Email地址';}\" onfocus=\"if(this.value=='请输入您的Email地址'){this.value='';}\" value=\"请输入您的Email地址\">");
            sb.Append("<a id=\"fw_subscribe\" href=\"javascript:void(0);\"><img width=\"36\" height=\"18\" src=\"/images/fwui/dubvbutton.jpg\"></a>");
            sb.Append("</p>");
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div class=\"foot-about\">");
            sb.Append("<p><img width=\"316\" height=\"18\" src=\"/images/fwui/qgdh.jpg\"></p>");
            sb.Append("<p><span class=\"email-icon\"><img width=\"25\" height=\"20\" src=\"/images/fwui/yx.jpg\"></span>福蛙咨询信箱&#12288;service@foodshop.example</p>");
            sb.Append("<p><a href=\"/about.aspx?id=22\">关于我们</a>&#12288;|&#12288;<a href=\"/about.aspx?id=23\">诚聘英才</a>&#12288;|&#12288;<a href=\"/about.aspx?id=24\">免责条款</a>&#12288;|&#12288;<a href=\"/about.aspx?id=25\">联系我们</a></p>");
            sb.Append("<p>Copyright@&nbsp;2011&nbsp;Norvoro&nbsp;ALL&nbsp;Rights&nbsp;Reserved&#12288;<a target=\"_blank\" href=\"http://www.miibeian.gov.cn\">京ICP备00000000号</a>&#12288;福蛙食品</p>");
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<script type=\"text/javascript\">");
            sb.Append("var _bdhmProtocol = ((\"https:\" == document.location.protocol) ? \" https://\" : \" http://\");");
            sb.Append("document.write(unescape(\"%3Cscript src='\" + _bdhmProtocol + \"hm.baidu.com/h.js%3FBAIDU_TONGJI_SITE_ID' type='text/javascript'%3E%3C/script%3E\"));");
            sb.Append("</script>");
            // Closes the body tag opened by SetPageHead.
            sb.Append("</body>");
            // Assigns rather than appends, so any earlier text in this Literal is replaced.
            // Passing the header's Literal here would drop the head and header.
            lt.Text = sb.ToString();
        }

        /// <summary>
        /// 设置目标文件的版本号
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        private static string GetSourceVersion(string sourceFile)
        {
            // Null passes through unchanged.
            if (sourceFile == null) return sourceFile;

            // A path that already has a query string gets &ver, otherwise ?ver. For example,
            // "/css/a.css" becomes "/css/a.css?ver=V" and "/js/b.js?x=1" becomes
            // "/js/b.js?x=1&ver=V", where V is WebCfg.CssVersion. Scripts use the same value, so
            // changing it gives every versioned file a new URL.
            if (sourceFile.IndexOf('?') >= 0)
                return sourceFile + "&ver=" + WebCfg.CssVersion;
            return sourceFile + "?ver=" + WebCfg.CssVersion;
        }

        /// <summary>
        /// 取cms热销
        /// </summary>
        /// <param name="cmsID"></param>
        /// <param name="isReview"></param>
        /// <returns></returns>
        private static string GetHotSale(string cmsID, bool isReview)
        {
            var cmsItems = RALDATIA.User.Cms.GetCmsList(cmsID, isReview);
            var sb = new System.Text.StringBuilder();
            // A null or empty list returns an empty string rather than an empty carousel.
            if (cmsItems != null && cmsItems.Count > 0)
            {
                sb.Append("<div class=\"rotate-list\" id=\"fh-rotate-list\">");
                sb.Append("<a class=\"rotate-prev\" href=\"javascript:void(0);\"></a>");
                sb.Append("<a class=\"rotate-next\" href=\"javascript:void(0);\"></a>");
                sb.Append("<ul class=\"rotate-list-con\">");
                for (int i = 0; i < cmsItems.Count; i++)
                {
                    // Each item becomes one linked 180×87 image, with its description as the hover
                    // title.
                    sb.Append("<li><a target=\"_blank\" title=\"" + cmsItems[i].Desciption + "\" href=\"" + cmsItems[i].Href
                              + "\"><img width=\"180\" height=\"87\"  src=\"" + cmsItems[i].ImgUrl + "\"/></a></li>");
                }
                sb.Append("</ul>");
                sb.Append("</div>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Renders the cart dropdown from the session cart and reports, through totalCount, the
        /// summed quantity of the items it could resolve. Group items are priced through
        /// GroupProductOp and plain products through the promotion price. Lines whose item can no
        /// longer be found are left out. Example: 2 × 12.50 and 1 × 8.00 give totalCount 3 and a
        /// total of 33.00.
        /// </summary>
        public static string GetMiniCart(PageBase basePage, out int totalCount)
        {
            var cartData = ShopCartV2.GetShopCart(basePage.webSession);
            decimal totalPrice = 0;
            totalCount = 0;
            // A missing or empty cart returns only the empty message, with totalCount 0 and no
            // total line. If rows exist but none resolve, the total line is still written with 0
            // items.
            if (cartData == null || cartData.Rows.Count == 0)
                return "<p class=\"empty\">您的购物车暂无商品！<p>";
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < cartData.Rows.Count; i++)
            {
                var count = (int)cartData.Rows[i]["COUNT"];
                var itemID = (string)cartData.Rows[i]["ITEM_ID"];
                string itemName = string.Empty;
                string itemRedirectUrl = string.Empty;
                string itemImgUrl = string.Empty;
                decimal itemPrice = 0;
                string redirectItemID = string.Empty;

                // CART_ITEM_TYPE decides how the row is resolved. ProductGroup rows use
                // DISCOUNT_ID and ITEM_VALUE; every other type is looked up as a product by
                // ITEM_ID.
                if ((ShoppingCartType)cartData.Rows[i]["CART_ITEM_TYPE"] == ShoppingCartType.ProductGroup)
                {
                    //组式单品
                    var itemVaue = (string)cartData.Rows[i]["ITEM_VALUE"];
                    var groupID = cartData.Rows[i]["DISCOUNT_ID"].ToString();
                    var variantProduct = GroupProductOp.GetGroupProduct(groupID, itemVaue);
                    if (variantProduct == null)
                    {
                        // A group item that no longer resolves is removed from the session's cart
                        // and skipped, so it neither renders nor counts.
                        ShopCartV2.DeleteShopCartItem(basePage.webSession, itemID);
                        continue;
                    }
                    // SpecialPrice is nullable and must have a value here, since .Value throws
                    // InvalidOperationException otherwise.
                    totalPrice += count * variantProduct.SpecialPrice.Value;
                    totalCount += count;
                    itemName = variantProduct.ProductName;
                    itemPrice = variantProduct.SpecialPrice.Value;
                    itemRedirectUrl = variantProduct.ProductUrl;
                    redirectItemID = itemID;
                }
                else
                {
                    // A product missing from the cache is skipped but stays in the cart, unlike
                    // the group case above.
                    var product = Business.Product.GetProductFromCache(itemID, true);
                    if (product == null)
                        continue;
                    var prices = Business.Promotion.GetPromotionPrice(product);
                    // The second entry of the promotion price array is taken as the unit price.
                    itemPrice = (decimal)prices[1];
                    totalPrice += count * itemPrice;
                    totalCount += count;
                    itemRedirectUrl = product.ProdUrl;
                    itemImgUrl = product.GetImage(0, 4);
                    redirectItemID = product.ProductID;
                    itemName = product.ProductName;
                }
                sb.Append("<dl class=\"cart-item clearfix\">");
                sb.Append("<dt class=\"p-img\">");
                sb.Append("<a target=\"_blank\" href=\"" + itemRedirectUrl + "\">");
                // Group items leave itemImgUrl empty, so their link is rendered without an image.
                if (!string.IsNullOrEmpty(itemImgUrl))
                {
                    sb.Append("<img src=\"" + itemImgUrl + "\">");
                }
                sb.Append("</a>");
                sb.Append("</dt>");
                sb.Append("<dd class=\"p-name\">");
                sb.Append("<a href=\"" + itemRedirectUrl + "\">" + itemName + "</a>");
                sb.Append("</dd>");
                sb.Append("<dd class=\"p-extra\">");
                // f2 fixes two decimals, so 12.5 shows as 12.50. The delete link carries the row's
                // ITEM_ID as its element id.
                sb.Append("<strong>￥" + itemPrice.ToString("f2") + "×" + count + "</strong><br>"
                + "<a href=\"#none\" class=\"DeleteProduct\" id=\"" + itemID + "\">删除</a>");
                sb.Append("</dd>");
                sb.Append("</dl>");
            }
            sb.Append("<div class=\"cl-ft\">");
            // The totals cover only the lines rendered above.
            sb.Append("共<b>" + totalCount + "</b>件商品，金额合计：<b>￥" + totalPrice.ToString("f2") + "</b>");
            sb.Append("<a id=\"btn_checkout\"href=\"#\">去结算</a>");
            sb.Append("</div>");
            return sb.ToString();
        }


        /// <summary>
        /// 组合分类菜单 
        /// </summary>
        /// <param name="isReview"></param>
        /// <returns></returns>
        protected static string GetCategories(bool isReview)
        {
            // Only the live menu is cached; review mode builds the drafts afresh each time and
            // leaves the cached live menu alone.
            var localCacheKey = "FW_COMMENT_EMNU_SORT_V2";
            string localCacheData = isReview ? null : LocalCache.GetLocalCache<string>(localCacheKey);
            // An empty cached string counts as a miss, and the menu is rebuilt.
            if (!string.IsNullOrEmpty(localCacheData))
            {
                return localCacheData;
            }
            // All six CMS menus are fetched before any markup is written; each becomes the fly-out
            // panel under one fixed category heading below.
            var menu_Xx = GetMenuItem("MENU_XX", isReview);
            var menu_Bj = GetMenuItem("MENU_BJ", isReview);
            var menu_Ct = GetMenuItem("MENU_CT", isReview);
            var menu_Ly = GetMenuItem("MENU_LY", isReview);

            //MENU_CF
            var menu_Cf = GetMenuItem("MENU_CF", isReview);
            //MENU_SX
            var menu_Sx = GetMenuItem("MENU_SX", isReview);

     
            var sb = new System.Text.StringBuilder();
            sb.Append("<div id=\"fn-cate\">");
            sb.Append("<h2 class=\"cate-bd\">");
            sb.Append("<a href=\"#\"><s></s>全部商品分类</a>");
            sb.Append("</h2>");
            sb.Append("<div id=\"fnc-con\" >");          
            // The category headings and their quick links are fixed in code; only the fly-out
            // panels come from the CMS.
            sb.Append("<div class=\"menu_item menu_first \">");
            sb.Append("<h2 class=\"menu_i\">");
            sb.Append("休闲食品");
            sb.Append("<span>");
            sb.Append("<a href=\"/products/n-0-0-0-n-n-n-n-n-p1.html\">干果</a>");
            sb.Append("<a href=\"/products/n-0-0-1-n-n-n-n-n-p1.html\">糖果</a>");
            sb.Append("</span>");
            sb.Append("</h2>");
            sb.Append("<div class=\"menu_c\">");
            sb.Append(menu_Xx);
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div class=\"menu_item\">");
            sb.Append("<h2 class=\"menu_i\">");
            sb.Append("保健食品");
            sb.Append("<span>");
            sb.Append("<a href=\"/products/n-0-0-7-n-n-n-n-n-p1.html\">枣</a>");
            sb.Append("<a href=\"/products/n-0-0-0-8-1-n-n-n-p1.html\">核桃</a>");
            sb.Append("</span>");
            sb.Append("</h2>");
            sb.Append("<div class=\"menu_c\" style=\"top:50px;\">");
            sb.Append(menu_Bj);
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div class=\"menu_item\">");
            sb.Append("<h2 class=\"menu_i\">");
            sb.Append("冲调饮品");
            sb.Append("<span>");
            sb.Append("<a href=\"/products/n-0-2-1-0-n-n-n-n-p1.html\">咖啡</a>");
            sb.Append("<a href=\"/products/n-0-2-1-3-n-n-n-n-p1.html\">豆浆</a>");
            sb.Append("</span>");
            sb.Append("</h2>");
            sb.Append("<div class=\"menu_c\">");
            sb.Append(menu_Ct);
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div class=\"menu_item\">");
            sb.Append("<h2 class=\"menu_i\">");
            sb.Append("粮油食品");
            sb.Append("<span>");
            sb.Append("<a href=\"/products/n-0-3-0-n-n-n-n-n-p1.html\">米面</a>");
            sb.Append("<a href=\"/products/n-0-3-1-n-n-n-n-n-p1.html\">油</a>");
            sb.Append("</span>");
            sb.Append("</h2>");
            sb.Append("<div class=\"menu_c\"  style=\"top:130px;\">");
            sb.Append(menu_Ly);
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div class=\"menu_item\">");
            sb.Append("<h2 class=\"menu_i\">");
            sb.Append("厨房调料");
            sb.Append("<span>");
            sb.Append("<a href=\"/products/n-0-4-0-n-n-n-n-n-p1.html\">调味品</a>");
            sb.Append("</span>");
            sb.Append("</h2>");
            sb.Append("<div class=\"menu_c\" style=\"top:130px;\">");
            sb.Append(menu_Cf);
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div class=\"menu_item\">");
            sb.Append("<h2 class=\"menu_i\">");
            sb.Append("生鲜日配");
            sb.Append("<span>");
            sb.Append("<a href=\"/products/n-1-n-n-n-n-n-n-n-p1.html\">水果</a>");
            sb.Append("<a href=\"/products/n-1-2-n-n-n-n-n-n-p1.html\">鲜肉</a>");
            sb.Append("</span>");
            sb.Append("</h2>");
            sb.Append("<div class=\"menu_c\" style=\"top:130px;\">");
            sb.Append(menu_Sx);
            sb.Append("</div>");
            sb.Append("</div>");
            sb.Append("<div class=\"menu_item menu_last\"></div>");
            sb.Append("</div>");
            sb.Append("</div>");
            localCacheData = sb.ToString();

            // Only live menus are stored. Until this cached entry is gone, CMS changes to these
            // lists do not reach the live menu.
            if (!isReview) LocalCache.SetLocalCache(localCacheKey, localCacheData, 25);
            return sb.ToString();
        }

        /// <summary>
        /// Renders one two-level fly-out. Each item of the cmsID list becomes a heading link, and
        /// its children come from a second CMS list whose ID is cmsID plus "_" plus the item's
        /// ItemID, e.g. MENU_XX_12 for item 12. That costs one extra CMS lookup per item;
        /// GetCategories caches the combined output outside review mode.
        /// </summary>
        protected static string GetMenuItem(string cmsID, bool isReview)
        {
            var cmsItems = RALDATIA.User.Cms.GetCmsList(cmsID, isReview);
            // A null list gives an empty panel, and a null child list gives a heading with an
            // empty dd.
            if (cmsItems == null)
                return "";
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < cmsItems.Count; i++)
            {
                // sps-1, sps-2 and so on number the groups by position, starting at 1.
                sb.Append("<dl class=\"cate_con clearfix sps-" + (i + 1) + "\">");
                sb.Append("<dt><a href=\"" + cmsItems[i].Href + "\">" + cmsItems[i].Desciption + "</a></dt>");
                sb.Append("<dd>");
                var childrenCmsID = cmsID + "_" + cmsItems[i].ItemID;
                var childrenMenuItems = RALDATIA.User.Cms.GetCmsList(childrenCmsID, isReview);
                if (childrenMenuItems != null)
                {
                    for (int j = 0; j < childrenMenuItems.Count; j++)
                    {
                        sb.Append("<em><a href=\"" + childrenMenuItems[j].Href + "\">" + childrenMenuItems[j].Desciption + "</a></em>");
                    }
                }
                sb.Append("</dd>");
                sb.Append("</dl>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 热门搜索
        /// </summary>
        /// <param name="isReview"></param>
        /// <returns></returns>
        protected static string GetKeyWord(string key, bool isReview)
        {
            // The 5 is passed to GetCmsItemList as is; separately, at most seven of the returned
            // items are shown.
            var cmsItems = Business.UserCms.GetCmsItemList(key, isReview, 5);
            if (cmsItems == null) return string.Empty;
            int len = cmsItems.Count > 7 ? 7 : cmsItems.Count;
            var sb = new System.Text.StringBuilder();

            for (int i = 0; i < len; i++)
            {
                sb.Append("<a");
                // When a colour is set, it is written as an inline style on that link only.
                if (!string.IsNullOrEmpty(cmsItems[i].Color))
                {
                    sb.Append(" style=\"color:" + cmsItems[i].Color + "\"");
                }
                sb.Append(" href=\"" + cmsItems[i].Href + "\">" + cmsItems[i].Desciption + "</a>");
                // Separators go only between links: three items give a | b | c, with none after
                // the last.
                if (i < len - 1)
                {
                    sb.Append("&nbsp;|&nbsp");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Supplies the search box value: the current request's keyword query parameter, or a
        /// default hot word.
        /// </summary>
        private static string GetKeyWord()
        {
            var keyword = HttpContext.Current.Request.QueryString["keyword"];
            // A missing or empty keyword, or the value "n", falls back to the default.
            if (string.IsNullOrEmpty(keyword) || keyword == "n")
            {
                keyword = "饮料"; //默认搜索热词
            }
            else
            {
                // Attribute-encoded because the result is placed inside the value attribute of the
                // search input; the default needs no encoding.
                keyword = HttpUtility.HtmlAttributeEncode(keyword);
            }
            return keyword;
        }
    }
}
