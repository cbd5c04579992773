/*
 * Holds one order recipient's details as settable strings: full name, full address, telephone,
 * mobile, and province, city and county. It carries no logic of its own.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using RALDATIA.DAO;
using RALDATIA.Model;

public class OrderUserInfo
{
    public OrderUserInfo() { }
    public string fullname { get; set; }
    public string full_address { get; set; }
    public string telephone { get; set; }
    public string mobile { get; set; }
    public string province { get; set; }
    public string city { get; set; }
    public string county { get; set; }
}
