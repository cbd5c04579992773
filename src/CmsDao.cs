/*
 * Reads and writes rows of WEB_CMS through SqlHelper, keyed by the integer cms_id. AddCms and
 * EditCms write only the metadata (title, description, keyword, type). EditCmsContent writes the
 * draft body to CMS_CONTENT and clears IS_PUBLIC. CmsContentPublish then copies the draft into
 * cms_content_public, so a new body only becomes public when an edit is followed by a publish.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using RALDATIA.Common;
public class CmsDao
{
    /// <summary>
    /// Only GetUserCms builds its SQL from this field; the other methods name the table inline.
    /// </summary>
    private static string TABLE_NAME = "WEB_CMS";

    public static int AddCms(string title, string description, int type, string keyword)
    {
        SqlParameter[] parms = new SqlParameter[] {
			                                new SqlParameter("CMS_TITLE"        , title        ),
			                                new SqlParameter("CMS_DESCRIPTION"       , description       ),
			                                new SqlParameter("CMS_KEYWORD"        , keyword        ),
			                                new SqlParameter("CMS_TYPE"      , type)
			};
        // The body column is not set here; it is written later through EditCmsContent.
        return SqlHelper.ExecuteInsert("web_cms", parms);


    }
    public static int EditCmsContent(int cmsID, string description)
    {
        // Every content edit marks the article unpublished, and the public copy keeps its old text
        // until CmsContentPublish runs again.
        int isPublish = 0;
        SqlParameter[] parms = new SqlParameter[] {
			                                new SqlParameter("CMS_CONTENT"        , description),
			                                new SqlParameter("IS_PUBLIC"       , isPublish)
		                                            };
        return SqlHelper.ExecuteUpdate("WEB_CMS", parms, "cms_id=" + cmsID);
    }

    public static bool CmsContentPublish(int cmsID)
    {
        // Copies draft to public in one statement; returns false when no row has that id.
        string sql = "update web_cms set cms_content_public=cms_content,is_public=1 where cms_id=" + cmsID;
        return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) > 0;
    }

    public static int EditCms(int cmsID, string title, string description, int type, string keyword)
    {
        SqlParameter[] parms = new SqlParameter[] {
			                                new SqlParameter("CMS_TITLE"        , title        ),
			                                new SqlParameter("CMS_DESCRIPTION"       , description),
			                                new SqlParameter("CMS_KEYWORD"        , keyword),
			                                new SqlParameter("CMS_TYPE"      , type)
		                                            };
        return SqlHelper.ExecuteUpdate("web_cms", parms, "cms_id=" + cmsID);
    }


    public static string GetCmsContent(int cmsID)
    {
        string sql = "select cms_content from web_cms where CMS_ID=" + cmsID;
        // The 'as string' cast yields null both when no row matches and when the column is NULL.
        return SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql) as string;
    }

    public static DataTable GetCmsContentDT(int cmsID)
    {
        string sql = "SELECT CMS_TITLE,CMS_KEYWORD,CMS_DESCRIPTION,CMS_CONTENT FROM WEB_CMS WHERE CMS_ID=" + cmsID;
        return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
    }
    /*
	 * 获取一篇文章的信息
	 */
    public static RALDATIA.Model.CmsInfo GetUserCms(int cmsID)
    {
        string sql = "select CMS_TITLE,CMS_DESCRIPTION,CMS_KEYWORD ,CMS_TYPE from " + TABLE_NAME + " where cms_id=" + cmsID;
        using (SqlDataReader objReader = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql))
        {
            RALDATIA.Model.CmsInfo item = null;
            // Only the first row is read, and null is returned when there is none; NULL columns
            // leave the matching property at its default.
            if (objReader.Read())
            {
                item = new RALDATIA.Model.CmsInfo();
                if (!objReader.IsDBNull(0))
                {
                    item.Title = objReader.GetString(0);
                }
                if (!objReader.IsDBNull(1))
                {
                    item.Description = objReader.GetString(1);
                }
                if (!objReader.IsDBNull(2))
                {
                    item.Keyword = objReader.GetString(2);
                }
                if (!objReader.IsDBNull(3))
                {
                    item.Type = objReader.GetInt32(3);
                }
            }
            return item;
        }
    }
}
