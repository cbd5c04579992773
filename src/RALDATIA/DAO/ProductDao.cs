/*
 * Reads and writes product data in the shop database through SqlHelper on SHOP_CONN_STR. It covers
 * listing queries over v_product and the lookup tables, a mapper that turns the product view into
 * ProductInfo objects keyed by product ID, and updates to ERP_PRODUCT and WEB_IMAGE. Most methods
 * taking a product ID first check it with Verify.IsNumber or Verify.IsProductID. On failure they
 * return false, null, an empty string or 0 without querying, and only then put the ID into SQL
 * text. Written column values go in SqlParameter arrays passed with a table name to ExecuteUpdate,
 * ExecuteInsert or CheckExist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using RALDATIA.Common;
using RALDATIA.Model;

namespace RALDATIA.DAO
{
    public class ProductDao
    {
        /// <summary>
        /// 获取所有商品
        /// </summary>
        public static DataTable GetAllProduct(bool isAll=false)
        {
            // GetProductList reads these columns back by name, so renaming or dropping one here
            // breaks that mapper at run time.
            string sql = "select prodid,prodname,price,brandid,branchid,departmentid,sortid,sortsubid";
            sql += ",branchname,deptname,sortname,sortsubname,brandname,click_count,show,description";
            sql += " ,adddate,xsprice,stock,Tag,IS_GIFT,IS_SALE ,LIMIT_TYPE,ImageTag,SubName,SubNameStartDate,SubNameEndDate ";
            sql += " ,SaleRegion,grossweigh,MiniSaleUnit ";
            sql += " from v_product ";
            // By default only rows with show=1 are returned; isAll=true drops the filter and
            // includes hidden products.
            if (!isAll)
            {
                sql += " where show=1";
            }
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// Updates one ERP_PRODUCT value, passing name as the parameter name to ExecuteUpdate.
        /// Returns true when at least one row is reported changed. A non-numeric productID returns
        /// false before any database call.
        /// </summary>
        public static bool SetProductProperty(string name,string productID,object value)
        {
            if (!Verify.IsNumber(productID))
            {
                return false;
            }
            SqlParameter[] parameters = 
            { 
                new SqlParameter(name,value)        
            };
            return SqlHelper.ExecuteUpdate("ERP_PRODUCT", parameters, " prodid=" + productID) > 0;
        }

        public static  IDictionary<string, ProductInfo> GetProductList()
        {
            // Shorthand for loading shown products only.
            return GetProductList(false);
        }
        /// <summary>
        /// Maps each v_product row to a ProductInfo keyed by ProductID. Nullable columns are tested
        /// by type or against DBNull and left at their defaults when absent, while the required
        /// ones are cast directly.
        /// </summary>
        public static IDictionary<string, ProductInfo> GetProductList(bool isLoadAll)
        {
            DataTable table = GetAllProduct(isLoadAll);
            IDictionary<string, ProductInfo> productList = new Dictionary<string, ProductInfo>();
            // A null table yields an empty dictionary, never null.
            if (table != null)
            {
                for (int index = 0; index < table.Rows.Count;index ++)
                {
                    ProductInfo product = new ProductInfo();
                    product.ProductID = table.Rows[index]["prodid"].ToString();
                    product.ProductName = table.Rows[index]["prodname"].ToString();
                    // Convert.ToInt32 throws on DBNull, so these ID columns must be non-null in
                    // the view.
                    product.BranchID = Convert.ToInt32(table.Rows[index]["branchid"]);
                    product.BranchName = table.Rows[index]["branchname"].ToString();
                    product.BrandID = Convert.ToInt32(table.Rows[index]["brandid"]);
                    product.BrandName = table.Rows[index]["brandname"].ToString();
                    product.DepartmentID = Convert.ToInt32(table.Rows[index]["departmentid"].ToString());
                    product.DepartmentName = table.Rows[index]["deptname"].ToString();
                    product.SortID = Convert.ToInt32(table.Rows[index]["sortid"]);
                    product.SortName = table.Rows[index]["sortname"].ToString();
                    product.SortSubID = Convert.ToInt32(table.Rows[index]["sortsubid"]);
                    product.SortSubName = table.Rows[index]["sortsubname"].ToString();
                    product.Description = table.Rows[index]["description"].ToString();
                    // A direct cast, so a NULL adddate throws InvalidCastException.
                    product.AddDate = (DateTime)table.Rows[index]["adddate"];
                    DateTime? startDate = null;
                    DateTime? endDate = null;
                    int minu = 0;
                    // An int MiniSaleUnit of 0 or below is raised to 1 (0 → 1, 6 → 6), while a
                    // NULL or non-int value sets 0. That makes 0 mean "not set" and 1 the smallest
                    // real unit.
                    if (table.Rows[index]["MiniSaleUnit"] is int)
                    {
                        minu = (int)table.Rows[index]["MiniSaleUnit"];
                        product.MiniSaleUnit = minu > 0 ? minu : 1;
                    }
                    else
                    {
                        product.MiniSaleUnit = 0;
                    }
                    if (table.Rows[index]["SubNameStartDate"] is DateTime)
                    {
                        startDate = new Nullable<DateTime>((DateTime)table.Rows[index]["SubNameStartDate"]);
                    }
                    if (table.Rows[index]["SubNameEndDate"] is DateTime)
                    {
                        endDate = new Nullable<DateTime>((DateTime)table.Rows[index]["SubNameEndDate"]);
                    }
                    // Now is read per row and compared against the optional window just built.
                    DateTime now = DateTime.Now;
                    // SubTitle is set only while now lies strictly inside the window, and a
                    // missing bound counts as open. Example: start NULL and end tomorrow → set;
                    // end earlier today → SubTitle keeps its default. SubName must also be a
                    // non-NULL string.
                    if ((!startDate.HasValue || startDate.Value < now) && (!endDate.HasValue || endDate.Value > now) && table.Rows[index]["SubName"] is string)
                    {
                        product.SubTitle = (string)table.Rows[index]["SubName"];
                    }
                    // These type checks leave the ProductInfo default in place when the column is
                    // NULL or of another type.
                    if (table.Rows[index]["grossweigh"] is decimal)
                    {
                        product.Weight = (decimal)table.Rows[index]["grossweigh"];
                    }
                    if (table.Rows[index]["SaleRegion"] is string)
                    {
                        product.SaleRegion = (string)table.Rows[index]["SaleRegion"];
                    }

                    if (table.Rows[index]["ImageTag"] is int)
                    {
                        product.ImageTag = (int)table.Rows[index]["ImageTag"];
                    }
                    if (table.Rows[index]["ImageTag"] is int)
                    {
                        product.ImageTag = (int)table.Rows[index]["ImageTag"];
                    }
                    if (table.Rows[index]["Tag"] is string)
                    {
                        product.Tags = (string)table.Rows[index]["Tag"];
                    }

                    if (table.Rows[index]["LIMIT_TYPE"] is int)
                    {
                        product.LimitType = (int)table.Rows[index]["LIMIT_TYPE"];
                    }

                    // NULL IS_SALE and IS_GIFT both become false here.
                    if (table.Rows[index]["IS_SALE"] is bool)
                    {
                        product.IsOnSale = (bool)table.Rows[index]["IS_SALE"];
                    }else
                    {
                        product.IsOnSale = false;
                    }
                    if (table.Rows[index]["IS_GIFT"] is bool)
                    {
                        product.IsGift = (bool)table.Rows[index]["IS_GIFT"];
                    }
                    else
                    {
                        product.IsGift = false;
                    }
                    // The view's price column feeds Vprice, while xsprice below feeds Price.
                    if (table.Rows[index]["price"] != DBNull.Value)
                    {
                        product.Vprice = (decimal)table.Rows[index]["price"];
                    }

                    // stock and xsprice are cast without a DBNull check, so a NULL in either
                    // throws.
                    product.Stock = (int)table.Rows[index]["stock"];
                    product.Price = (decimal)table.Rows[index]["xsprice"];
                    // A NULL show or click_count column leaves the default.
                    if (table.Rows[index]["show"] != DBNull.Value)
                    {
                        product.IsShow = (bool)table.Rows[index]["show"];
                    }
                    if (table.Rows[index]["click_count"] != DBNull.Value)
                    {
                        product.ClickCount = (int)table.Rows[index]["click_count"];
                    }
                    // When the view returns the same prodid twice, the first row's object is kept
                    // and later ones are skipped.
                    if (!productList.ContainsKey(product.ProductID))
                    {
                        productList.Add(product.ProductID, product);
                    }
                }
            }
            return productList;
        }

        /// <summary>
        /// Upserts one image slot: CheckExist on PRODUCT_ID plus sort picks update or insert.
        /// Returns true when the chosen statement reports a positive count. A non-numeric ID
        /// returns false before any lookup.
        /// </summary>
        public static bool EditProductImg(string prodID,int sort,string imgPath)
        {
            if (!Verify.IsNumber(prodID))
            {
                return false;
            }
            SqlParameter[] paras = 
            { 
                new SqlParameter("PRODUCT_ID",prodID),
                new SqlParameter("sort",sort)
            };

            if (SqlHelper.CheckExist("web_image", paras))
            {
                return UpdateProdutImg(prodID, sort, imgPath) > 0;
            }
            else
            {
                return AddProdutImg(prodID, sort, imgPath) > 0;
            }
        }

        /// <summary>
        /// Inserts a WEB_IMAGE row for product, slot and path. EditProductImg treats a result above
        /// zero as success.
        /// </summary>
        static int AddProdutImg(string prodID,int sort,string imgPath)
        {
            SqlParameter[] paras = 
            { 
                new SqlParameter("PRODUCT_ID",prodID),
                new SqlParameter("SORT",sort),
                new SqlParameter("image",imgPath)
            };

            return SqlHelper.ExecuteInsert("web_image", paras);
        }
        
        /// <summary>
        /// Rewrites the image path of the row matching sort and product_id, setting SORT to the
        /// same value it is matched on. The ID is compared as a quoted string and is checked by the
        /// caller, EditProductImg.
        /// </summary>
        static int UpdateProdutImg(string prodID, int sort, string imgPath)
        {
            SqlParameter[] paras = 
            { 
                new SqlParameter("SORT",sort),
                new SqlParameter("image",imgPath)
            };

            return SqlHelper.ExecuteUpdate("web_image", paras, " sort=" + sort + " and product_id='" + prodID + "'");
        }

        /// <summary>
        /// Returns null, not an empty table, for a non-numeric ID; callers must handle both.
        /// </summary>
        public static DataTable GetProductImg(string prodID)
        {  
            if (!Verify.IsNumber(prodID))
            {
                return null;
            }
            string sql = "select PRODUCT_ID,IMAGE,SORT FROM WEB_IMAGE WHERE PRODUCT_ID=" + prodID;
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        public static string GetProductDesc(string prodID)
        {
            if (!Verify.IsNumber(prodID))
            {
                return "";
            }
            string sql = "select DESCRIPTION FROM ERP_PRODUCT WHERE PRODID=" + prodID;

            // A null scalar becomes an empty string, and a DBNull description also ends up empty
            // because DBNull.ToString() is empty.
            object oDesc = SqlHelper.ExecuteScalar(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
            if (oDesc != null)
                return oDesc.ToString();
            else
                return "";
        }

        /// <summary>
        /// Returns the affected row count, or 0 for a non-numeric ID, so 0 does not tell the two
        /// cases apart.
        /// </summary>
        public static int EditProductDesc(string prodID,string prodDesc)
        {
            if (!Verify.IsNumber(prodID))
            {
                return 0;
            }
            SqlParameter[] paras = 
            { 
                new SqlParameter("description",prodDesc)
            };

            return SqlHelper.ExecuteUpdate("ERP_PRODUCT", paras, "prodid=" + prodID);
        }


        /// <summary>
        /// 获取所有商品的商品图片
        /// </summary>
        /// <returns>商品图片</returns>
        public static DataTable GetProductImg()
        {
            // Ordering by product then SORT lets callers group every image per product in slot
            // order.
            string sql = " SELECT [IMAGE],PRODUCT_ID,SORT FROM  WEB_IMAGE order by PRODUCT_ID,SORT";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// 获取所有商品的商品扩展属性
        /// </summary>
        /// <returns>商品扩展属性</returns>
        public static DataTable GetProductProperty()
        {
            // Returns every extension property of every product, one row per property;
            // GetProductNav reads the NAV subset of the same table.
            string sql = "select PRODUCT_ID , PROPERTY_ID , PROPERTY_NAME ,PROPERTY_VALUE  from ERP_PRODUCT_EXTENTSION ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// 获取商品 所属部门
        /// </summary>
        /// <returns>商品部门列表</returns>
        public static DataTable GetDept()
        {
            // The lookup tables are read unfiltered. Branch, department, sort and sub-sort IDs
            // form a hierarchy that the later tables repeat as columns.
            string sql = "SELECT  [BRANCHID],[DEPARTMENTID],[DEPARTMENT]  from erp_department ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }


        /// <summary>
        /// 获取商品所属类别
        /// </summary>
        /// <returns>商品类别列表</returns>
        public static DataTable GetSort()
        {
            string sql = "SELECT  [BRANCHID] ,[DEPARTMENTID],[SORTID],[SORT] FROM [ERP_SORT] ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }


        /// <summary>
        /// 获取商品所属子类别
        /// </summary>
        /// <returns>商品类别列表</returns>
        public static DataTable GetSubSort()
        {
            string sql = "SELECT  [BRANCHID],[DEPARTMENTID],[SORTID],[SORTSUBID],[SORTSUB] FROM [erp_sort_sub] ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// 获取商品所属子部门
        /// </summary>
        public static DataTable GetBranch()
        {
            string sql = "SELECT  [BRANCHID] ,[BRANCH] FROM [ERP_BRANCH] ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// 获取商品的品牌列表
        /// </summary>
        /// <returns>品牌列表</returns>
        public static DataTable GetBrand()
        {
            string sql = "SELECT  [BRANDID] ,[BRAND] FROM [ERP_BRAND] ";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// 获取商品的导航类别
        /// </summary>
        /// <returns>商品的导航类别</returns>
        public static DataTable GetProductNav(string productID)
        {
            // This query takes any ID text rather than a numeric-checked one: null becomes an
            // empty literal and single quotes are doubled inside the quoted value.
            string sql = "SELECT PROPERTY_ID,PROPERTY_VALUE FROM ERP_PRODUCT_EXTENTSION WHERE  PROPERTY_NAME ='NAV' AND   PRODUCT_ID='" + (productID ?? "").Replace("'", "''") + "'";
            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, sql);
        }

        /// <summary>
        /// Adds clickCount to the stored counter within one UPDATE, so no read of the old value is
        /// needed. Returns false for an ID failing IsProductID or when no row matched.
        /// </summary>
        public static Boolean IncProductClick(string prodID, int clickCount)
        {
            if (!Verify.IsProductID(prodID))
            {
                return false;

            }
            string strSql = "UPDATE ERP_PRODUCT SET CLICK_COUNT=CLICK_COUNT+" + clickCount + " WHERE PRODID='" + prodID + "'";

            return SqlHelper.ExecuteNonQuery(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql) > 0;
        }

        public static DataTable GetInformation(string prodID)
        {
            if (!Verify.IsProductID(prodID))
                return null;

            // NULL IS_SALE and IS_GIFT read back as 1 and NULL LIMIT_TYPE as -2 here, unlike
            // GetProductList, which maps NULL flags to false.
            string strSql = "select prodname,click_count,TAG ,isNull(IS_SALE,1) as IS_SALE,isNull(IS_GIFT,1) as IS_GIFT,isNull(LIMIT_TYPE,-2) as LIMIT_TYPE,imageTag,SubName,SubNameStartDate,SubNameEndDate,SaleRegion,MiniSaleUnit from ERP_PRODUCT where prodid=" + prodID;

            return SqlHelper.ExecuteDataTable(SqlHelper.SHOP_CONN_STR, CommandType.Text, strSql);
        }

        /// <summary>
        /// Overwrites twelve ERP_PRODUCT columns for one product. count goes to click_count,
        /// payType to LIMIT_TYPE and cornerMark to ImageTag. Null dates or miniSaleUnit are stored
        /// as DBNull instead of being skipped.
        /// </summary>
        public static bool UpdateProductionClick(string prodID, string prodname, int count, string tag,int isSale,int isGift,int payType,int cornerMark,string subName,DateTime? startDate,DateTime? endDate,string saleRegion,int? miniSaleUnit)
        {
            if (!Verify.IsProductID(prodID))
                return false;
            // Slots are filled out of order (11 is created before 10 and given its value later),
            // so all twelve must be assigned before ExecuteUpdate runs.
            SqlParameter[] sqlparms = new SqlParameter[12];
            sqlparms[0] = new SqlParameter("click_count", count);
            sqlparms[1] = new SqlParameter("prodname", prodname);
            sqlparms[2] = new SqlParameter("tag", tag);
            sqlparms[3] = new SqlParameter("IS_SALE", isSale);
            sqlparms[4] = new SqlParameter("IS_Gift", isGift);
            sqlparms[5] = new SqlParameter("LIMIT_TYPE", payType);
            sqlparms[6] = new SqlParameter("ImageTag", cornerMark);
            sqlparms[7] = new SqlParameter("SubName", subName);
            sqlparms[8] = new SqlParameter("SubNameStartDate",SqlDbType.DateTime);
            sqlparms[9] = new SqlParameter("SubNameEndDate",SqlDbType.DateTime);
            sqlparms[11] = new SqlParameter("MiniSaleUnit",SqlDbType.Int);
            // The boxing cast is needed because the conditional operator needs one type for both
            // DateTime and DBNull branches.
            sqlparms[8].Value = startDate.HasValue ? (object)startDate.Value : DBNull.Value;
            sqlparms[9].Value = endDate.HasValue ? (object)endDate.Value : DBNull.Value;
            sqlparms[10] = new SqlParameter("SaleRegion", saleRegion);
            sqlparms[11].Value = miniSaleUnit.HasValue ? (object)miniSaleUnit.Value : DBNull.Value;
            return SqlHelper.ExecuteUpdate("ERP_PRODUCT", sqlparms, "prodid=" + prodID) > 0;
        }
    }
}
