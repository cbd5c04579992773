/*
 * Static data access for freight rates and delivery companies in the shop database, each method a
 * single SqlHelper call against SHOP_CONN_STR with no state kept between calls. Rates live in
 * FreihtRates, keyed by Id and linked to a region in WEB_REGIONS and a company in DeliverCompany;
 * the lookups return DataTables for display, GetFreightRate maps one row into a FreightRate, and
 * the writes report success as whether at least one row changed.
 */
using RALDATIA.Model;
using RALDATIA.Common;
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Dao;

namespace RALDATIA.Dao
{
    public class FreightDao
    {
        public FreightDao()
        {
        }

        public static DataTable GetInformation(string freightId)
        {
            // Non-numeric ids return null before any query runs, so callers must handle null as
            // well as an empty table.
            if (!Verify.IsNumber(freightId))
                return null;
            // The inner joins drop a rate whose region or company row is missing, so such an id
            // yields an empty table.
            string sql = "select FreihtRates.Id as Id, RegionName,CompanyName,OriginalWeight,OriginalPrice,SubsequentPrice from  WEB_REGIONS inner join FreihtRates on WEB_REGIONS.RegionId=FreihtRates.RegionID inner join DeliverCompany on FreihtRates.CompanyID=DeliverCompany.Id where FreihtRates.Id=@freightId";
            SqlParameter parame = new SqlParameter("@freightId", freightId);
            return  SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parame);
        }

        public static bool UpdateFreiht(int freightId,decimal originalWeight,decimal originalPrice,decimal subSequentPrice)
        {
            // These parameter names are the FreihtRates column names, without the @ prefix used in
            // the hand-written queries, and go to ExecuteUpdate together with the table name.
            SqlParameter[] parames = new SqlParameter[]
                                         {
                                             new SqlParameter("OriginalWeight",originalWeight),
                                             new SqlParameter("OriginalPrice",originalPrice),
                                             new SqlParameter("SubsequentPrice",subSequentPrice),
                                         };
            // The where text is built from the integer id; true means at least one row was
            // updated.
            return SqlHelper.ExecuteUpdate("FreihtRates", parames, "id=" + freightId) > 0;
        }


        public static DataTable getProvs()
        {
            // No DISTINCT: a region with rates for two companies comes back twice, and only
            // regions with at least one rate and a non-null AreaId appear.
            string sql = "select WEB_REGIONS.RegionId,WEB_REGIONS.RegionName from WEB_REGIONS inner join FreihtRates on WEB_REGIONS.RegionId=FreihtRates.RegionID where AreaId is not null";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        public static DataTable getCitys(int provId)
        {
            // Cities are the regions whose ParentId is the given province's RegionId.
            string sql = "select RegionId,RegionName from WEB_REGIONS where ParentId=@parentId";
            SqlParameter parame = new SqlParameter("@parentId", provId);
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parame);
        }

        public static DataTable getCompanies()
        {
            string sql = "select * from DeliverCompany";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        public static bool AddFreiht(int regionId, int companyId, decimal originalWeight, decimal originalPrice, decimal subSequentPrice)
        {
            // The insert itself does not look for an existing region and company pair;
            // CheckFreihtExist answers that separately.
            string sql = "insert into FreihtRates(RegionID,CompanyID,OriginalWeight,OriginalPrice,SubsequentPrice)values(@regionId,@companyId,@originalWeight,@originalPrice,@subSequentPrice)";
            SqlParameter[] sp = new SqlParameter[]
                                    {
                                        new SqlParameter("@regionId",regionId),
                                        new SqlParameter("@companyId",companyId),
                                        new SqlParameter("@originalWeight",originalWeight),
                                        new SqlParameter("@originalPrice",originalPrice),
                                        new SqlParameter("@subSequentPrice",subSequentPrice)
                                    };
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql,sp) > 0;
        }

        public static bool CheckFreihtExist(int regionId, int companyId)
        {
            string sql = "select count(id) from FreihtRates where RegionID=@regionId and CompanyID=@companyId";
            SqlParameter[] parames = new SqlParameter[]{new SqlParameter("@regionId",regionId),new SqlParameter("@companyId",companyId)};
            // COUNT returns an int, so the unboxing cast matches; any count above zero means the
            // pair already has a rate.
            return (int)SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parames) > 0;
        }

        public static DataTable GetCompanyInfo(int companyId)
        {
            string sql = "select * from DeliverCompany where id=@companyId";
            SqlParameter parame = new SqlParameter("@companyId", companyId);
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, parame);
        }

        public static bool UpdateCompany(int companyId, string companyName, string companyNote)
        {
            SqlParameter[] parames = new SqlParameter[]
                                         {
                                             new SqlParameter("companyName", companyName),
                                             new SqlParameter("Note", companyNote),
                                         };
            // Only CompanyName and Note are written; true when at least one row matched the id.
            return SqlHelper.ExecuteUpdate("DeliverCompany", parames, "id=" + companyId) > 0;
        }

        public static bool CheckCompanyExist(string companyName)
        {
            SqlParameter[] parames = new SqlParameter[]
                                         {
                                             new SqlParameter("companyName", companyName),
                                         };
            // Looks for an existing DeliverCompany row with the given name.
            return SqlHelper.CheckExist("DeliverCompany", parames);
        }

        public static bool AddCompany(string companyName, string companyNote)
        {
            SqlParameter[] parames = new SqlParameter[]
                                         {
                                             new SqlParameter("companyName", companyName),
                                             new SqlParameter("Note", companyNote),
                                         };
            return SqlHelper.ExecuteInsert("DeliverCompany", parames) > 0;
        }

        public static bool DelCompany(int companyId)
        {
            string sql = "delete from DeliverCompany where id=@companyId";
            // This statement removes only the company row and does not touch FreihtRates rows that
            // reference the company.
            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql, new SqlParameter("@companyId", companyId)) > 0;
        }

        #region 检索一个配送方式费用的详细信息

        public static FreightRate GetFreightRate(int regionID, int companyID)
        {
            string sql = " SELECT   Id,RegionID,CompanyID ,OriginalWeight ,OriginalPrice,SubsequentPrice";
            sql += " from FreihtRates";
            SqlDataReader rs;
            // Region and company ids are joined into the text as integers rather than passed as
            // parameters.
            sql += " where RegionID=" + regionID + " and CompanyID=" + companyID;
            rs = SqlHelper.ExecuteReader(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);

            // The using block disposes the reader on both return paths.
            using (rs)
            {
                // Only the first matching row is read, and with no row the method returns null.
                // The ordinals 0 to 5 follow the column order of the select, and a NULL in any of
                // them makes its Get call throw.
                if (rs.Read())
                {
                    return new FreightRate
                    {
                        Id = rs.GetInt32(0),
                        RegionId = rs.GetInt32(1),
                        CompanyId = rs.GetInt32(2),
                        OriginalWeight = rs.GetDecimal(3),
                        OriginalPrice = rs.GetDecimal(4),
                        SubsequentPrice = rs.GetDecimal(5)
                    };
                }
                return null;
            }
        }
        #endregion
    }
}
