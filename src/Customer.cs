/*
 * Declares a Customer class whose only member is an empty parameterless constructor, so it carries
 * no data or behavior.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALDATIA.Common;
using RALDATIA.DAO;
using RALDATIA.User;

/// <summary>
/// Summary description for Customer
/// </summary>
public class Customer
{
	public Customer()
	{
	}
}
