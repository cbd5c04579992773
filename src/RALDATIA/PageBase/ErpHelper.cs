/*
 * Writes the shared head and footer markup of admin pages into Literal controls, taking the title,
 * extra CSS and JS files and an inline startup script from the ErpBase page. SetCommonHeader
 * passes straight through to SetPageHead. Both methods append to the Literal's existing text
 * rather than replacing it, so calling one twice repeats its markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

namespace RALDATIA.PageBase
{
    public class ErpHelper 
    {
        public static void SetCommonHeader(Literal lt, ErpBase basePage)
        {
            SetPageHead(lt, basePage);
        }

        /// <summary>
        /// 把内部页面相同的页面头部抽出来，减少维护工作量
        /// </summary>
        /// <param name="basePage"></param>
        private static void SetPageHead(Literal lt,ErpBase basePage)
        {
            StringBuilder tempSb = new StringBuilder();
            tempSb.Append("<head>");
            tempSb.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n");
            tempSb.Append("<meta http-equiv=\"Content-Language\" content=\"zh-CN\" />\n");
            tempSb.Append("<title>" + basePage.PageTitle + "</title>\n");
            tempSb.Append("<link type=\"text/css\" href=\"/admin/css/smoothness/jquery-ui-1.8.16.custom.css\" rel=\"stylesheet\" />\n");
            tempSb.Append("<link href=\"/admin/css/jgrid/ui.jqgrid.css\" rel=\"stylesheet\" type=\"text/css\" />\n");
             tempSb.Append("<link href=\"/admin/css/site.css\" rel=\"stylesheet\" type=\"text/css\" />\n");
            // Page stylesheets come after the shared ones, so their rules win where selectors tie.
            // CssFiles must not be null, since its Length is read directly.
            for (int i = 0; i < basePage.CssFiles.Length; i++)
            {
                tempSb.Append("<link rel=\"stylesheet\" rev=\"stylesheet\" href=\"" + basePage.CssFiles[i] + "\" type=\"text/css\" />\n");
            }
            
            // jQuery loads before jQuery UI and the grid plugin, which need it present when they
            // load; keep this order.
            tempSb.Append("<script type=\"text/javascript\" src=\"/admin/js/jquery-1.6.2.min.js\"></script>\n");
            tempSb.Append("<script type=\"text/javascript\" src=\"/admin/js/jquery-ui-1.8.16.custom.min.js\"></script>");
            tempSb.Append("<script src=\"/admin/js/jgrid/grid.locale-cn.js\" type=\"text/javascript\"></script>\n");
            tempSb.Append("<script src=\"/admin/js/jgrid/jquery.jqGrid.min.js\" type=\"text/javascript\"></script>\n");
            tempSb.Append("<script src=\"/admin/js/json.js\" type=\"text/javascript\"></script>\n");
            tempSb.Append("<script src=\"/admin/fckeditor/fckeditor.js\" type=\"text/javascript\"></script>\n");
            tempSb.Append("<script src=\"/admin/js/admin.js\" type=\"text/javascript\"></script>\n");
            
            // Page scripts follow all shared scripts so they can use them; JsFiles, like CssFiles,
            // must be a non-null array.
            for (int i = 0; i < basePage.JsFiles.Length; i++)
            {
                tempSb.Append("<script type=\"text/javascript\" src=\"" + basePage.JsFiles[i] + "\"></script>\n");
            }
            // The inline script goes last in the head, after every file it may call; a null script
            // writes no tag.
            if (basePage.InitJsScript != null)
            {
                tempSb.Append("<script type=\"text/javascript\">\n");
                tempSb.Append(basePage.InitJsScript);
                tempSb.Append("</script>\n");
            }            
            
            tempSb.Append("</head>\n");
            lt.Text += tempSb.ToString();

        }

        /// <summary>
        /// 把内部页面相同的页面尾部抽出来，减少维护工作量
        /// </summary>
        /// <param name="basePage"></param>
        public static void SetCommonFooter(Literal lt, ErpBase basePage)
        {
            // Closes the body but writes no opening body tag, so the page must supply that itself;
            // the capacity of 3 is only a starting size, and the builder grows past it.
            StringBuilder sb = new StringBuilder(3);
            sb.Append("    <div class=\"footer\">");
            sb.Append("    </div>");
            sb.Append("</body>");
            lt.Text += sb.ToString();
        }
    }
}
