/*
 * Static data access for CMS rows through SqlHelper on the shop connection string. It covers
 * content reads by ID or title, saves to the content and publish columns, and insert, update, read
 * and delete of a row. Lookups by title bind @CmsTitle through QueryScalarByTitle, while methods
 * keyed by ID write the integer into the SQL text.
 */
using System.Data.SqlClient;
using System.Data;
using RALDATIA.Common;
using RALDATIA.Model;
using System;

public class UserCmsDao
{
    /// <summary>
    /// Used only by GetUserCms and DeleteUserCms; the other methods spell their table names inline.
    /// </summary>
    private static string TABLE_NAME = "WEB_USER_CMS";
    
    public static int EditCmsContent(int cmsID, string description)
    {
        SqlParameter[] parms = new SqlParameter[]{
            new SqlParameter("CMS_CONTENT", description)
        };
        return SqlHelper.ExecuteUpdate("WEB_CMS", parms, "cms_id=" + cmsID);
    }

    public static string GetCmsContent(int cmsID)
    {
        string sql = "select cms_content from web_user_cms where CMS_ID=" + cmsID;
        // "as string" gives null both when no row matches and when the column is DBNull.
        return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) as string;
    }

    public static string GetCmsContentByKey(string cmsKey)
    {
        string sql = "select cms_content from web_user_cms where cms_title=@CmsTitle";
        return QueryScalarByTitle(sql, cmsKey) as string;
    }
    public static string GetCmsContentPublishByKey(string cmsKey)
    {
        string sql = "select CMS_CONTENT_PUBLISH from web_user_cms where cms_title=@CmsTitle";
        return QueryScalarByTitle(sql, cmsKey) as string;
    }

    /// <summary>
    /// Opens its own connection, which ExecuteScalar needs open, and returns the first column of
    /// the first row, or null when no row matches.
    /// </summary>
    private static object QueryScalarByTitle(string sql, string cmsKey)
    {
        using (SqlConnection conn = new SqlConnection(SqlHelper.SHOP_CONN_STR))
        using (SqlCommand cmd = new SqlCommand(sql, conn))
        {
            cmd.CommandType = CommandType.Text;
            // A null key is bound as DBNull, which "=" never matches, so the result is null.
            cmd.Parameters.AddWithValue("@CmsTitle", (object)cmsKey ?? DBNull.Value);
            conn.Open();
            return cmd.ExecuteScalar();
        }
    }

    /// <summary>
    /// Writes CMS_CONTENT, the column GetCmsContentByKey reads; SaveCmsContentPublish writes the
    /// separate column GetCmsContentPublishByKey reads.
    /// </summary>
    public static int SaveCmsContent(int cmsID, string cmsContent)
    {
        SqlParameter[] parms = new SqlParameter[] { new SqlParameter("CMS_CONTENT", cmsContent) };
        return SqlHelper.ExecuteUpdate("WEB_USER_CMS", parms, "cms_id=" + cmsID);
    }
    public static int SaveCmsContentPublish(int cmsID, string cmsContent)
    {
        SqlParameter[] parms = new SqlParameter[] { new SqlParameter("CMS_CONTENT_PUBLISH", cmsContent) };
        return SqlHelper.ExecuteUpdate("WEB_USER_CMS", parms, "cms_id=" + cmsID);
    }

    public static int AddUserCms(string cmsTitle, string cmsDesc, string cmsPage)
    {
        SqlParameter[] parms = new SqlParameter[] { 
					new SqlParameter("CMS_TITLE", cmsTitle),
					new SqlParameter("CMS_DESC", cmsDesc),
					new SqlParameter("CMS_PAGE", cmsPage),
					new SqlParameter("CMS_CREATE_TIME", DateTime.Now) };
        return SqlHelper.ExecuteInsert("WEB_USER_CMS", parms);
    }

    public static int UpdateUserCms(int cmsID, string cmsTitle, string cmsDesc, string cmsPage)
    {
        SqlParameter[] parms = new SqlParameter[] { 
					new SqlParameter("CMS_TITLE", cmsTitle),
					new SqlParameter("CMS_DESC", cmsDesc),
					new SqlParameter("CMS_PAGE", cmsPage),
					new SqlParameter("CMS_CREATE_TIME", DateTime.Now) };
        // The update also resets CMS_CREATE_TIME to now, so after an edit that column holds the
        // time of the last update.
        return SqlHelper.ExecuteUpdate("WEB_USER_CMS", parms, " cms_id=" + cmsID);
    }

    public static UserCms GetUserCms(int cmsID)
    {
        string sql = "select cms_title,cms_desc,cms_page,cms_create_time from " + TABLE_NAME + " where cms_id=" + cmsID;
        using (SqlDataReader dr = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql))
        {
            UserCms cms = null;
            // Only the first row is read; when there is no row, cms stays null and null is
            // returned.
            if (dr.Read())
            {
                cms = new UserCms();
                // GetString throws on DBNull, so title, description and page must be non-null;
                // only the creation time is null-checked.
                cms.Title = dr.GetString(0);
                cms.Description = dr.GetString(1);
                cms.Page = dr.GetString(2);
                if (!dr.IsDBNull(3)) {
                    cms.CreateTime = dr.GetDateTime(3);
                }
            }
            return cms;
        }

    }

    public static int DeleteUserCms(int cmsID)
    {
        // T-SQL allows DELETE without FROM; the number of rows removed is returned, 0 when the ID
        // is absent.
        string sql = "delete " + TABLE_NAME + " where cms_id=" + cmsID;
        return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
    }


    public UserCmsDao()
    {

    }
}
