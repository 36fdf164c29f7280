/*
 * Serves a page whose only work on load is to mark the response as already expired and not
 * storable in any cache.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SelriFen
{
	/// <summary>
	/// Summary description for Default.
	/// </summary>
	public class Default : LNRASPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected void Page_Load(object sender, System.EventArgs e)
		{
			ExpirePageImmediately();
		}
	}
}
