/*
 * Fills the shared header and footer literals of a page just before rendering. OnInit creates the
 * session and records whether the "rw" query key is present. OnPreRender then hands each top-level
 * Literal whose ID names a known header or footer to the matching PageHelper or PageHelperV2
 * method, passing the page itself along with the literal, so its public title, keyword, script and
 * file fields go with it.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALDATIA.DAO;
using RALDATIA.User;

namespace RALDATIA.PageBase
{
    public class PageBase : Page
    {
        public string PageTitle = "示例商城";
        public string PageKeywords;
        public string PageDesc;
        public string InitJsScript;
        /// <summary>
        /// Both start as empty arrays, so code that walks them need not test for null.
        /// </summary>
        public string[] CssFiles = new string[0];
        public string[] JsFiles = new string[0];
        public string Source;
        public RALDATIA.User.Session webSession;
        public bool IsReview;
        public int PageID;



        public PageBase()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            webSession = new RALDATIA.User.Session(true);
            // Any value, even an empty one, sets IsReview; nothing here resets it to false.
            if (Request.QueryString["rw"] != null)
            {
                IsReview = true;
            }
            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (Page.Controls.Count > 0)
            {
                // Only direct children of the page are examined, so a literal nested in a form or
                // another container is not matched, and literals with other IDs are left
                // unchanged.
                foreach (Control ctrl in Page.Controls)
                {
                    if (ctrl is Literal)
                    {
                        Literal lt = (Literal)ctrl;
                        switch (lt.ID.ToString())
                        {
                            case "ltCommonHeader": PageHelper.SetCommonHeader(lt, this); break;//头部
                            case "ltIndexHeaderV2": PageHelper.SetPageHeadV2(lt, this); break;//新版首页头部
                            case "ltlEmptyHeader": PageHelper.SetEmptyHeader(lt, this); break;//空白头部
                            case "ltlCommonFooter": PageHelper.SetCommonFooter(lt, this); break;//通用尾部
                            case "ltEmptyFooter": PageHelper.SetEmptyFooter(lt, this); break;//空白尾部
                            case "ltTuanHeader": PageHelper.SetTuanHeader(lt, this); break;//头部
                            case "ltCommonHeaderV2": PageHelperV2.SetCommonHeader(lt, this); break;//新版头部
                            case "ltlCommonFooterV2": PageHelperV2.SetCommonFooter(lt, this); break;//新版通用尾部
                            default:

                                break;
                        }

                    }
                }
                base.OnPreRender(e);
            }
        }
    }
}
