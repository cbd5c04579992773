/*
 * Business-layer facade for products: it reads product records from the in-memory ProductProperty
 * cache and passes edits, image, description, click and property calls through to ProductDao,
 * mostly unchanged. Some reads first check that the product ID is numeric and return null
 * otherwise, and GetNavList turns raw navigation rows into a fixed set of six flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using RALDATIA.Common;
using System.Web.Management;
using RALDATIA.DAO;
using RALDATIA.Model;

namespace RALDATIA.Business
{
	public class Product
	{
		public Product()
		{
		}

		public static ProductInfo GetProductFromCache(string productID,bool onSaleOnly=true)
		{

			if (!Verify.IsNumber(productID))
			{
				return null;
			}
			// Lookup goes to ProductProperty's in-memory cache, not to the database; an ID absent
			// from it yields null.
			var product = ProductProperty.GetProduct(productID);

			if (product == null) return null;

			// With the default onSaleOnly, a cached product that is off sale is treated as
			// missing, so callers see null for it too.
			if (onSaleOnly && !product.IsOnSale) return null;

			return product;


			
		}

		public static bool EditProductImg(string prodID, int sort, string imgPath)
		{
			return ProductDao.EditProductImg(prodID, sort, imgPath);
		}

		public static DataTable GetProductImg(string prodID)
		{
			if (!Verify.IsNumber(prodID)) return null;
			return ProductDao.GetProductImg(prodID);
		}

		public static string GetProductDesc(string prodID)
		{

			return ProductDao.GetProductDesc(prodID);
		}

		/// <summary>
		/// 修改商品
		/// </summary>
		/// <param name="prodID"></param>
		/// <param name="prodname"></param>
		/// <param name="count"></param>
		/// <param name="isSale"></param>
		/// <param name="isGift"></param>
		/// <param name="cornerMark"></param>
		/// <param name="subName"></param>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <param name="saleRegion">地区</param>
		/// <param name="miniSaleUnit"></param>
		/// <returns></returns>
		public static bool UpdateProductionClick(string prodID, string prodname, int count, string tag, int isSale, int isGift, int payType, int cornerMark, string subName, DateTime? startDate, DateTime?endDate, string saleRegion, int? miniSaleUnit)
		{
			return ProductDao.UpdateProductionClick(prodID, prodname, count, tag, isSale, isGift, payType, cornerMark, subName, startDate, endDate, saleRegion, miniSaleUnit);
		}

		public static DataTable GetInformation(string prodID)
		{
			return ProductDao.GetInformation(prodID);
		}

		public static bool EditProductDesc(string prodID, string prodInfo)
		{
			// The DAO returns an affected-row count; any count above zero is reported as success.
			return ProductDao.EditProductDesc(prodID, prodInfo)>0;
		}
		/// <summary>
		/// 修改商品属性
		/// </summary>
		/// <param name="name"></param>
		/// <param name="productID"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool SetProductProperty(string name, string productID, object value)
		{
			return ProductDao.SetProductProperty(name, productID, value);
		}

		/// <summary>
		///  获取商品导航属性列表
		/// </summary>
		/// <param name="productID"></param>
		/// <returns></returns>
		public static Dictionary<string, string> GetNavList(string productID)
		{
			if (!Verify.IsNumber(productID))
			{
				return null;
			}
			var dt = ProductDao.GetProductNav(productID);
			if (dt == null) return null;
			Dictionary<string, string> navList = new Dictionary<string, string>();

			// NAV0 to NAV5 are always present in the result, even with no rows; null means the
			// product lacks that navigation property.
			navList.Add("NAV1", null);
			navList.Add("NAV2", null);
			navList.Add("NAV3", null);
			navList.Add("NAV4", null);
			navList.Add("NAV5", null);
			navList.Add("NAV0", null);
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				string navName = "NAV" + dt.Rows[i]["PROPERTY_ID"].ToString();
				// Property IDs outside 0 to 5 have no slot and are dropped; e.g. rows with
				// PROPERTY_ID 2 and 7 give NAV2 = "1" and every other key null.
				if (navList.ContainsKey(navName))
				{
					navList[navName] = "1";
				}
			}
			return navList;
		}

		public static bool IncProductClick(string prodID, int clickCount)
		{
			return ProductDao.IncProductClick(prodID, clickCount);
		}
	}
}
