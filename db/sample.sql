-- A small sample of the shop's rows, applied after db/schema.sql (services.sh), so that the
-- storefront (web/default.aspx) has something to show and the admin pages someone to log in:
-- four products with their branch, departments, sorts, sub-sorts, brands and images, a few
-- regions, the CMS lists the storefront header reads (hot words, hot sale, category menus) and
-- one admin user of group 1 (web.config AccessGroup/GetGroup group_1).
-- Ids: products 1000001-1000004, every other id 1-9.

-------------------------------------------------------------------------------- catalogue

INSERT INTO ERP_BRANCH(BRANCHID,BRANCH) VALUES(1,N'食品馆');

INSERT INTO ERP_DEPARTMENT(BRANCHID,DEPARTMENTID,DEPARTMENT) VALUES(1,1,N'休闲食品');
INSERT INTO ERP_DEPARTMENT(BRANCHID,DEPARTMENTID,DEPARTMENT) VALUES(1,2,N'冲调饮品');
INSERT INTO ERP_DEPARTMENT(BRANCHID,DEPARTMENTID,DEPARTMENT) VALUES(1,3,N'粮油食品');

INSERT INTO ERP_SORT(BRANCHID,DEPARTMENTID,SORTID,SORT) VALUES(1,1,1,N'干果');
INSERT INTO ERP_SORT(BRANCHID,DEPARTMENTID,SORTID,SORT) VALUES(1,2,1,N'咖啡');
INSERT INTO ERP_SORT(BRANCHID,DEPARTMENTID,SORTID,SORT) VALUES(1,3,1,N'米面');

INSERT INTO ERP_SORT_SUB(BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SORTSUB) VALUES(1,1,1,1,N'红枣');
INSERT INTO ERP_SORT_SUB(BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SORTSUB) VALUES(1,1,1,2,N'核桃');
INSERT INTO ERP_SORT_SUB(BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SORTSUB) VALUES(1,2,1,1,N'咖啡豆');
INSERT INTO ERP_SORT_SUB(BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SORTSUB) VALUES(1,3,1,1,N'大米');

INSERT INTO ERP_BRAND(BRANDID,BRAND) VALUES(1,N'西域果园');
INSERT INTO ERP_BRAND(BRANDID,BRAND) VALUES(2,N'云岭');
INSERT INTO ERP_BRAND(BRANDID,BRAND) VALUES(3,N'稻花香');

INSERT INTO ERP_PRODUCT(PRODID,PRODNAME,PRICE,XSPRICE,STOCK,BRANDID,BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SHOW,GROSSWEIGH,IS_SALE,IS_GIFT,DESCRIPTION)
VALUES('1000001',N'新疆和田大枣500g',39.90,39.90,200,1,1,1,1,1,1,0.550,1,0,N'和田骏枣，个大肉厚。');
INSERT INTO ERP_PRODUCT(PRODID,PRODNAME,PRICE,XSPRICE,STOCK,BRANDID,BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SHOW,GROSSWEIGH,IS_SALE,IS_GIFT,DESCRIPTION)
VALUES('1000002',N'新疆薄皮核桃1kg',59.00,59.00,150,1,1,1,1,2,1,1.050,1,0,N'薄皮易剥，果仁饱满。');
INSERT INTO ERP_PRODUCT(PRODID,PRODNAME,PRICE,XSPRICE,STOCK,BRANDID,BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SHOW,GROSSWEIGH,IS_SALE,IS_GIFT,DESCRIPTION)
VALUES('1000003',N'云南小粒咖啡豆250g',58.00,58.00,80,2,1,2,1,1,1,0.300,1,0,N'保山小粒咖啡，中度烘焙。');
INSERT INTO ERP_PRODUCT(PRODID,PRODNAME,PRICE,XSPRICE,STOCK,BRANDID,BRANCHID,DEPARTMENTID,SORTID,SORTSUBID,SHOW,GROSSWEIGH,IS_SALE,IS_GIFT,DESCRIPTION)
VALUES('1000004',N'五常稻花香大米5kg',89.00,89.00,60,3,1,3,1,1,1,5.100,1,0,N'五常产区当季新米。');

SET IDENTITY_INSERT WEB_IMAGE ON;
INSERT INTO WEB_IMAGE(ID,PRODUCT_ID,SORT,IMAGE) VALUES(1,'1000001',0,N'/product/1000001/1.jpg');
INSERT INTO WEB_IMAGE(ID,PRODUCT_ID,SORT,IMAGE) VALUES(2,'1000002',0,N'/product/1000002/1.jpg');
INSERT INTO WEB_IMAGE(ID,PRODUCT_ID,SORT,IMAGE) VALUES(3,'1000003',0,N'/product/1000003/1.jpg');
INSERT INTO WEB_IMAGE(ID,PRODUCT_ID,SORT,IMAGE) VALUES(4,'1000004',0,N'/product/1000004/1.jpg');
SET IDENTITY_INSERT WEB_IMAGE OFF;
GO

-------------------------------------------------------------------------------- regions

-- Depth 1 province, 2 city, 3 district.
INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE) VALUES(1,N'北京',0,1,1,0);
INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE) VALUES(2,N'北京市',1,1,2,0);
INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE) VALUES(3,N'朝阳区',2,1,3,0);
INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE) VALUES(4,N'海淀区',2,2,3,0);
INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE) VALUES(5,N'新疆',0,2,1,1);
INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE) VALUES(6,N'乌鲁木齐市',5,1,2,1);
INSERT INTO WEB_REGIONS(RegionID,RegionName,ParentID,Sort,Depth,IS_PAY_ONLINE) VALUES(7,N'天山区',6,1,3,1);
GO

-------------------------------------------------------------------------------- CMS lists of the storefront header

-- Looked up by CMS_TITLE; CMS_CONTENT is the draft (?rw review mode), CMS_CONTENT_PUBLISH what
-- visitors see; both are JSON lists of CmsItem. A menu item's sub-links are the list
-- "<menu key>_<ItemID>".
SET IDENTITY_INSERT WEB_USER_CMS ON;
INSERT INTO WEB_USER_CMS(CMS_ID,CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CREATE_TIME,CMS_CONTENT,CMS_CONTENT_PUBLISH) VALUES(1,'COMMON_KEYOWRD',N'热门搜索',N'/',getdate(),
N'[{"Sort":"1","ItemID":"1","Desciption":"大枣","Href":"/search?keyword=大枣"},{"Sort":"2","ItemID":"2","Desciption":"咖啡","Href":"/search?keyword=咖啡","Color":"#c00"},{"Sort":"3","ItemID":"3","Desciption":"大米","Href":"/search?keyword=大米"}]',
N'[{"Sort":"1","ItemID":"1","Desciption":"大枣","Href":"/search?keyword=大枣"},{"Sort":"2","ItemID":"2","Desciption":"咖啡","Href":"/search?keyword=咖啡","Color":"#c00"},{"Sort":"3","ItemID":"3","Desciption":"大米","Href":"/search?keyword=大米"}]');
INSERT INTO WEB_USER_CMS(CMS_ID,CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CREATE_TIME,CMS_CONTENT,CMS_CONTENT_PUBLISH) VALUES(2,'INDEX_HOTSALE',N'头部热销',N'/',getdate(),
N'[{"Sort":"1","ItemID":"1","ImgUrl":"/images/hotsale/1000001.jpg","Desciption":"新疆和田大枣","Href":"/product/1000001.html"},{"Sort":"2","ItemID":"2","ImgUrl":"/images/hotsale/1000003.jpg","Desciption":"云南小粒咖啡豆","Href":"/product/1000003.html"}]',
N'[{"Sort":"1","ItemID":"1","ImgUrl":"/images/hotsale/1000001.jpg","Desciption":"新疆和田大枣","Href":"/product/1000001.html"},{"Sort":"2","ItemID":"2","ImgUrl":"/images/hotsale/1000003.jpg","Desciption":"云南小粒咖啡豆","Href":"/product/1000003.html"}]');
INSERT INTO WEB_USER_CMS(CMS_ID,CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CREATE_TIME,CMS_CONTENT,CMS_CONTENT_PUBLISH) VALUES(3,'MENU_XX',N'分类菜单：休闲食品',N'/',getdate(),
N'[{"Sort":"1","ItemID":"1","Desciption":"干果","Href":"/products/n-1-1-1-n-n-n-n-n-p1.html"}]',
N'[{"Sort":"1","ItemID":"1","Desciption":"干果","Href":"/products/n-1-1-1-n-n-n-n-n-p1.html"}]');
INSERT INTO WEB_USER_CMS(CMS_ID,CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CREATE_TIME,CMS_CONTENT,CMS_CONTENT_PUBLISH) VALUES(4,'MENU_XX_1',N'分类菜单：干果',N'/',getdate(),
N'[{"Sort":"1","ItemID":"1","Desciption":"红枣","Href":"/products/n-1-1-1-1-n-n-n-n-p1.html"},{"Sort":"2","ItemID":"2","Desciption":"核桃","Href":"/products/n-1-1-1-2-n-n-n-n-p1.html"}]',
N'[{"Sort":"1","ItemID":"1","Desciption":"红枣","Href":"/products/n-1-1-1-1-n-n-n-n-p1.html"},{"Sort":"2","ItemID":"2","Desciption":"核桃","Href":"/products/n-1-1-1-2-n-n-n-n-p1.html"}]');
INSERT INTO WEB_USER_CMS(CMS_ID,CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CREATE_TIME,CMS_CONTENT,CMS_CONTENT_PUBLISH) VALUES(5,'MENU_CT',N'分类菜单：冲调饮品',N'/',getdate(),
N'[{"Sort":"1","ItemID":"1","Desciption":"咖啡","Href":"/products/n-1-2-1-n-n-n-n-n-p1.html"}]',
N'[{"Sort":"1","ItemID":"1","Desciption":"咖啡","Href":"/products/n-1-2-1-n-n-n-n-n-p1.html"}]');
INSERT INTO WEB_USER_CMS(CMS_ID,CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CREATE_TIME,CMS_CONTENT,CMS_CONTENT_PUBLISH) VALUES(6,'MENU_CT_1',N'分类菜单：咖啡',N'/',getdate(),
N'[{"Sort":"1","ItemID":"1","Desciption":"咖啡豆","Href":"/products/n-1-2-1-1-n-n-n-n-p1.html"}]',
N'[{"Sort":"1","ItemID":"1","Desciption":"咖啡豆","Href":"/products/n-1-2-1-1-n-n-n-n-p1.html"}]');
INSERT INTO WEB_USER_CMS(CMS_ID,CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CREATE_TIME,CMS_CONTENT,CMS_CONTENT_PUBLISH) VALUES(7,'MENU_LY',N'分类菜单：粮油食品',N'/',getdate(),
N'[{"Sort":"1","ItemID":"1","Desciption":"米面","Href":"/products/n-1-3-1-n-n-n-n-n-p1.html"}]',
N'[{"Sort":"1","ItemID":"1","Desciption":"米面","Href":"/products/n-1-3-1-n-n-n-n-n-p1.html"}]');
INSERT INTO WEB_USER_CMS(CMS_ID,CMS_TITLE,CMS_DESC,CMS_PAGE,CMS_CREATE_TIME,CMS_CONTENT,CMS_CONTENT_PUBLISH) VALUES(8,'MENU_LY_1',N'分类菜单：米面',N'/',getdate(),
N'[{"Sort":"1","ItemID":"1","Desciption":"大米","Href":"/products/n-1-3-1-1-n-n-n-n-p1.html"}]',
N'[{"Sort":"1","ItemID":"1","Desciption":"大米","Href":"/products/n-1-3-1-1-n-n-n-n-p1.html"}]');
SET IDENTITY_INSERT WEB_USER_CMS OFF;
GO

-------------------------------------------------------------------------------- admin

-- Password "admin123", stored as AdminUser.UserLogin compares it (Utility.GetMd5String: Base64
-- of the MD5 of the UTF-16 text). UserLogin lets a user in only when USER_FORBIDDEN is true.
SET IDENTITY_INSERT ADMIN_USERS ON;
INSERT INTO ADMIN_USERS(USER_ID,USER_NAME,USER_REALNAME,USER_PASSWORD,USER_GROUP_ID,USER_FORBIDDEN,USER_CREATE_TIME)
VALUES(1,N'admin',N'管理员','w2cl3mpxr0owK1XAq0+rzA==',1,1,getdate());
SET IDENTITY_INSERT ADMIN_USERS OFF;
GO
