-- Shop database: every table and view the code reads or writes, with the columns it uses.
-- Types are read off the code (casts, reader calls, parameter types); money is decimal(20,2).
-- Object and column names keep the code's spellings (FreihtRates, Catagory, SOURT_IP, CRATE_TIME ...).
-- Apply with any SQL Server client; the SQL Server stand-in in stubs/SqlServer applies it with --schema.

-------------------------------------------------------------------------------- orders

CREATE TABLE WEB_ORDER (
    ORDER_ID        varchar(25)    NOT NULL PRIMARY KEY,
    USER_ID         int            NOT NULL,
    USER_NAME       nvarchar(50)   NULL,
    CONSIGNEE       nvarchar(50)   NULL,
    TELPHONE        varchar(50)    NULL,
    MOBILE          varchar(50)    NULL,
    PROVINCE        varchar(20)    NULL,
    CITY            varchar(20)    NULL,
    AREA            varchar(20)    NULL,
    ADDRESS         nvarchar(200)  NULL,
    SUM_MONEY       decimal(20,2)  NOT NULL DEFAULT 0,
    FREIGHT         int            NOT NULL DEFAULT 0,
    SUM_PAY         decimal(20,2)  NOT NULL DEFAULT 0,
    SUM_PAIED       decimal(20,2)  NOT NULL DEFAULT 0,
    SOURCE          nvarchar(50)   NULL,
    SOURT_IP        varchar(50)    NULL,
    PAY_TYPE_ID     varchar(2)     NULL,
    PAY_TYPE        nvarchar(50)   NULL,
    PAY_TYPE_SUB_ID varchar(2)     NULL,
    DELIVER_TIME    nvarchar(50)   NULL,
    STATUS          int            NOT NULL DEFAULT 0,
    CREATE_TIME     datetime       NOT NULL DEFAULT getdate(),
    ORDER_TYPE      int            NOT NULL DEFAULT 0,
    COUPON_ID       varchar(20)    NULL,
    DISCOUNT_SUM    decimal(20,2)  NOT NULL DEFAULT 0,
    COUPON_VALUE    decimal(20,2)  NOT NULL DEFAULT 0,
    ORDER_NOTE      nvarchar(500)  NULL,
    GIFT_CARD_ID    varchar(25)    NULL,
    GIFT_CARD_VALUE decimal(20,2)  NOT NULL DEFAULT 0,
    IFPAY           int            NOT NULL DEFAULT 0
);
GO

-- No STATUS or CREATE_TIME here: both are named unqualified in a join with WEB_ORDER.
CREATE TABLE WEB_ORDER_DETAIL (
    ORDER_ID     varchar(25)    NOT NULL,
    PRODUCT_ID   varchar(50)    NOT NULL,
    PRODUCT_NAME nvarchar(200)  NULL,
    VPRICE       decimal(20,2)  NOT NULL DEFAULT 0,
    PRICE        decimal(20,2)  NOT NULL DEFAULT 0,
    COUNT        int            NOT NULL DEFAULT 1,
    PROMOTION_ID int            NULL
);
GO

CREATE TABLE WEB_ORDER_LOG (
    ORDER_ID    varchar(25)    NOT NULL,
    PAYTYPE_ID  varchar(2)     NULL,
    PAY_TYPE    nvarchar(50)   NULL,
    STATUS      int            NULL,
    OLD_SUM_PAY decimal(20,2)  NULL,
    SUM_PAY     decimal(20,2)  NULL,
    USER_NAME   nvarchar(50)   NULL,
    IP          varchar(50)    NULL,
    CREATE_TIME datetime       NOT NULL DEFAULT getdate()
);
GO

-------------------------------------------------------------------------------- users, addresses, regions, freight

CREATE TABLE WEB_USER (
    UserID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    LoginName       nvarchar(100)  NOT NULL,
    Password        varchar(32)    NULL,
    RegisterTime    datetime       NOT NULL DEFAULT getdate(),
    Source          nvarchar(50)   NULL,
    UserName        nvarchar(100)  NULL,
    usersendmessage int            NULL
);
GO

CREATE TABLE ADMIN_USERS (
    USER_ID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    USER_NAME        nvarchar(50)   NOT NULL,
    USER_REALNAME    nvarchar(50)   NOT NULL,
    USER_PASSWORD    varchar(32)    NULL,
    USER_GROUP_ID    int            NOT NULL DEFAULT 0,
    USER_FORBIDDEN   bit            NOT NULL DEFAULT 0,
    USER_CREATE_TIME datetime       NULL
);
GO

CREATE TABLE WEB_ADDRESS (
    ADDRESS_ID  int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    USER_ID     int            NOT NULL,
    CONSIGNEE   nvarchar(50)   NOT NULL,
    PROVINCE    int            NOT NULL DEFAULT 0,
    CITY        int            NOT NULL DEFAULT 0,
    AREA        int            NOT NULL DEFAULT 0,
    ADDRESS     nvarchar(200)  NOT NULL,
    MOBILE      varchar(50)    NULL,
    TELPHONE    varchar(50)    NULL,
    EMAIL       varchar(100)   NULL,
    CREATE_TIME datetime       NOT NULL DEFAULT getdate(),
    IS_DEFAULT  bit            NOT NULL DEFAULT 0
);
GO

CREATE TABLE WEB_REGIONS (
    RegionID      int            NOT NULL PRIMARY KEY,
    RegionName    nvarchar(50)   NOT NULL,
    ParentID      int            NOT NULL DEFAULT 0,
    Sort          int            NOT NULL DEFAULT 0,
    Depth         int            NOT NULL DEFAULT 1,
    IS_PAY_ONLINE bit            NOT NULL DEFAULT 0,
    AreaId        int            NULL
);
GO

CREATE TABLE FreihtRates (
    Id              int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RegionID        int            NOT NULL,
    CompanyID       int            NOT NULL,
    OriginalWeight  decimal(20,3)  NOT NULL DEFAULT 0,
    OriginalPrice   decimal(20,2)  NOT NULL DEFAULT 0,
    SubsequentPrice decimal(20,2)  NOT NULL DEFAULT 0
);
GO

CREATE TABLE DeliverCompany (
    Id          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CompanyName nvarchar(100)  NOT NULL,
    Note        nvarchar(500)  NULL
);
GO

-------------------------------------------------------------------------------- catalogue (ERP)

-- PRICE (may be NULL), XSPRICE, STOCK, the five lookup ids, SHOW, ADDDATE and GROSSWEIGH are the
-- columns v_product needs that have no other home.
CREATE TABLE ERP_PRODUCT (
    PRODID           varchar(7)     NOT NULL PRIMARY KEY,
    PRODNAME         nvarchar(200)  NOT NULL,
    PRICE            decimal(20,2)  NULL,
    XSPRICE          decimal(20,2)  NOT NULL DEFAULT 0,
    STOCK            int            NOT NULL DEFAULT 0,
    BRANDID          int            NOT NULL DEFAULT 0,
    BRANCHID         int            NOT NULL DEFAULT 0,
    DEPARTMENTID     int            NOT NULL DEFAULT 0,
    SORTID           int            NOT NULL DEFAULT 0,
    SORTSUBID        int            NOT NULL DEFAULT 0,
    SHOW             bit            NOT NULL DEFAULT 1,
    ADDDATE          datetime       NOT NULL DEFAULT getdate(),
    GROSSWEIGH       decimal(20,3)  NULL,
    CLICK_COUNT      int            NOT NULL DEFAULT 0,
    TAG              nvarchar(200)  NULL,
    IS_SALE          bit            NULL,
    IS_GIFT          bit            NULL,
    LIMIT_TYPE       int            NULL,
    ImageTag         int            NULL,
    SubName          nvarchar(200)  NULL,
    SubNameStartDate datetime       NULL,
    SubNameEndDate   datetime       NULL,
    SaleRegion       nvarchar(200)  NULL,
    MiniSaleUnit     int            NULL,
    DESCRIPTION      nvarchar(max)  NULL
);
GO

CREATE TABLE ERP_PRODUCT_EXTENTSION (
    PRODUCT_ID     varchar(7)     NOT NULL,
    PROPERTY_ID    varchar(20)    NOT NULL,
    PROPERTY_NAME  nvarchar(50)   NOT NULL,
    PROPERTY_VALUE nvarchar(500)  NULL
);
GO

CREATE TABLE ERP_BRANCH (
    BRANCHID int           NOT NULL PRIMARY KEY,
    BRANCH   nvarchar(50)  NOT NULL
);
GO

CREATE TABLE ERP_DEPARTMENT (
    BRANCHID     int           NOT NULL,
    DEPARTMENTID int           NOT NULL,
    DEPARTMENT   nvarchar(50)  NOT NULL,
    PRIMARY KEY (BRANCHID, DEPARTMENTID)
);
GO

CREATE TABLE ERP_SORT (
    BRANCHID     int           NOT NULL,
    DEPARTMENTID int           NOT NULL,
    SORTID       int           NOT NULL,
    SORT         nvarchar(50)  NOT NULL,
    PRIMARY KEY (BRANCHID, DEPARTMENTID, SORTID)
);
GO

CREATE TABLE ERP_SORT_SUB (
    BRANCHID     int           NOT NULL,
    DEPARTMENTID int           NOT NULL,
    SORTID       int           NOT NULL,
    SORTSUBID    int           NOT NULL,
    SORTSUB      nvarchar(50)  NOT NULL,
    PRIMARY KEY (BRANCHID, DEPARTMENTID, SORTID, SORTSUBID)
);
GO

CREATE TABLE ERP_BRAND (
    BRANDID int           NOT NULL PRIMARY KEY,
    BRAND   nvarchar(50)  NOT NULL
);
GO

CREATE TABLE WEB_IMAGE (
    ID         int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PRODUCT_ID varchar(7)     NOT NULL,
    SORT       int            NOT NULL DEFAULT 0,
    IMAGE      nvarchar(200)  NULL
);
GO

-- The column order matters: CategoryDao inserts without a column list.
CREATE TABLE Catagory (
    ID              int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name            nvarchar(100)  NULL,
    ParentId        int            NULL,
    Published       int            NULL,
    [Delete]        int            NULL,
    DisplayOrder    int            NULL,
    FullName        nvarchar(500)  NULL,
    CreateDate      datetime       NULL,
    CreateUser      nvarchar(50)   NULL,
    MetaKeywords    nvarchar(500)  NULL,
    MetaTitle       nvarchar(200)  NULL,
    MetaDescription nvarchar(500)  NULL
);
GO

-------------------------------------------------------------------------------- content

CREATE TABLE WEB_CMS (
    CMS_ID             int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CMS_TITLE          nvarchar(200)  NULL,
    CMS_DESCRIPTION    nvarchar(500)  NULL,
    CMS_KEYWORD        nvarchar(200)  NULL,
    CMS_TYPE           int            NULL,
    CMS_CONTENT        nvarchar(max)  NULL,
    CMS_CONTENT_PUBLIC nvarchar(max)  NULL,
    IS_PUBLIC          int            NOT NULL DEFAULT 0
);
GO

CREATE TABLE WEB_USER_CMS (
    CMS_ID              int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CMS_TITLE           nvarchar(200)  NOT NULL,
    CMS_DESC            nvarchar(500)  NOT NULL,
    CMS_PAGE            nvarchar(200)  NOT NULL,
    CMS_CREATE_TIME     datetime       NULL,
    CMS_CONTENT         nvarchar(max)  NULL,
    CMS_CONTENT_PUBLISH nvarchar(max)  NULL
);
GO

CREATE TABLE WEB_TOPTIC (
    TOPTIC_ID   int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TITLE       nvarchar(200)  NOT NULL,
    TOP_CONTENT nvarchar(max)  NOT NULL DEFAULT '',
    DATA        nvarchar(max)  NULL,
    START_TIME  datetime       NULL,
    END_TIME    datetime       NULL,
    ADD_TIME    datetime       NULL
);
GO

-------------------------------------------------------------------------------- comments, favourites, subscriptions, SMS, EDM

-- No STATUS, ORDER_ID or ORDER_TIME here: they are named unqualified in a join with WEB_COMMENT_USER.
CREATE TABLE WEB_COMMENT_PRODUCT (
    COMMENT_ID      int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    USER_ID         int             NOT NULL,
    PRODUCT_ID      varchar(7)      NOT NULL,
    COMMENT_TITLE   nvarchar(200)   NULL,
    COMMENT_CONTENT nvarchar(2000)  NOT NULL,
    COMMENT_SCORE1  int             NULL,
    COMMENT_SCORE2  int             NULL,
    COMMENT_SCORE3  int             NULL,
    COMMENT_SCORE4  int             NULL,
    COMMENT_SCORE5  int             NULL,
    CREATE_TIME     datetime        NOT NULL DEFAULT getdate(),
    COMMENT_REPLY   nvarchar(2000)  NULL,
    VERIFY_TIME     datetime        NULL,
    VERIFY_USER     nvarchar(50)    NULL,
    VERIFY_STATUS   int             NOT NULL DEFAULT 1,
    USER_NAME       nvarchar(100)   NOT NULL DEFAULT ''
);
GO

-- No CREATE_TIME here (see above).
CREATE TABLE WEB_COMMENT_USER (
    ID         int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    USER_ID    int            NOT NULL,
    ORDER_ID   varchar(25)    NULL,
    ORDER_TIME datetime       NULL,
    STATUS     bit            NOT NULL DEFAULT 0,
    PRODUCT_ID varchar(7)     NOT NULL,
    COMMENT_ID int            NULL
);
GO

CREATE TABLE WEB_FAVORITES (
    ID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    USER_ID     int            NOT NULL,
    PRODUCT_ID  varchar(7)     NOT NULL,
    CREATE_TIME datetime       NOT NULL DEFAULT getdate()
);
GO

CREATE TABLE WEB_SUBSCRIPTION (
    ID          int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TYPE        int            NOT NULL DEFAULT 0,
    USER_ID     int            NULL,
    CONSIGNEE   nvarchar(50)   NULL,
    EMAIL       varchar(100)   NULL,
    PROVINCE    varchar(20)    NULL,
    CITY        varchar(20)    NULL,
    AREA        varchar(20)    NULL,
    ADDRESS     nvarchar(200)  NULL,
    CREATE_TIME datetime       NULL,
    Mobile      varchar(50)    NULL,
    Postalcode  varchar(20)    NULL
);
GO

CREATE TABLE WEB_SMS (
    SmsID    int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Mobile   varchar(50)     NULL,
    Message  nvarchar(1000)  NULL,
    SendDate datetime        NULL,
    Status   varchar(20)     NULL
);
GO

CREATE TABLE WEB_EDM (
    EDM_ID int NOT NULL PRIMARY KEY,
    COUNT  int NOT NULL DEFAULT 0
);
GO

-------------------------------------------------------------------------------- promotions, pricing, group-buy, coupons, gift cards

CREATE TABLE WEB_PROMOTION (
    PRODUCT_ID      varchar(7)     NOT NULL,
    PROMOTION_NAME  nvarchar(50)   NULL,
    PROMOTION_TYPE  int            NOT NULL DEFAULT 0,
    START_TIME      datetime       NOT NULL,
    END_TIME        datetime       NOT NULL,
    PROMOTION_VALUE decimal(20,2)  NOT NULL,
    CREATE_TIME     datetime       NULL,
    ADD_USER        nvarchar(50)   NULL,
    UPDATE_TIME     datetime       NULL,
    UPDAER_USER     nvarchar(50)   NULL
);
GO

CREATE TABLE WEB_PROD_PROMOTION (
    PROMOTION_ID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TYPE         int            NOT NULL DEFAULT 0,
    TITLE        nvarchar(200)  NOT NULL,
    START_TIME   datetime       NOT NULL,
    END_TIME     datetime       NOT NULL,
    LIMITED_SUM  int            NOT NULL DEFAULT 0,
    IS_VALID     bit            NOT NULL DEFAULT 0,
    PRODUCT_LIST nvarchar(max)  NULL
);
GO

CREATE TABLE WEB_TIER_PRICE (
    PRODUCT_ID  varchar(7)     NOT NULL PRIMARY KEY,
    PRICE_LIST  nvarchar(max)  NULL,
    START_TIME  datetime       NOT NULL,
    END_TIME    datetime       NOT NULL,
    CREATE_USER nvarchar(50)   NULL,
    CRATE_TIME  datetime       NULL,
    UPDATE_USER nvarchar(50)   NULL,
    UPDATE_TIME datetime       NULL
);
GO

CREATE TABLE WEB_UNIFORM_PRODUCT (
    ID            int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    NAME          nvarchar(200)  NOT NULL,
    VALUE         decimal(20,2)  NOT NULL DEFAULT 0,
    START_TIME    datetime       NOT NULL,
    END_TIME      datetime       NOT NULL,
    LIMITED_COUNT int            NOT NULL DEFAULT 0,
    PRODUCT_LIST  nvarchar(max)  NULL
);
GO

CREATE TABLE WEB_TUAN (
    ID            int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TITLE         nvarchar(200)  NOT NULL,
    SUBTITLE      nvarchar(500)  NOT NULL,
    NOTE          nvarchar(2000) NULL,
    DESCRIPTION   nvarchar(max)  NULL,
    COMMENTS      nvarchar(max)  NULL,
    VPRICE        decimal(20,2)  NULL,
    PRICE         decimal(20,2)  NULL,
    START_TIME    datetime       NOT NULL,
    END_TIME      datetime       NOT NULL,
    SALE_COUNT    int            NOT NULL DEFAULT 0,
    MAX_COUNT     int            NOT NULL DEFAULT 0,
    DEFAULT_COUNT int            NOT NULL DEFAULT 0,
    IMAGE         nvarchar(200)  NULL,
    DETAIL_IMAGE  nvarchar(200)  NULL,
    PRODUCT_ID    varchar(50)    NULL,
    SORT          int            NULL,
    CREATE_TIME   datetime       NULL,
    UPDATE_TIME   datetime       NULL,
    CREATE_USER   nvarchar(50)   NULL,
    UPDATE_USER   nvarchar(50)   NULL
);
GO

-- COUPON_VALUE is int: every reader unboxes it with (int).
CREATE TABLE WEB_COUPON_BATCH (
    BATCH_ID              varchar(6)     NOT NULL PRIMARY KEY,
    COUPON_NAME           nvarchar(100)  NULL,
    COUPON_KEY            varchar(12)    NULL,
    COUPON_VALUE          int            NOT NULL DEFAULT 0,
    COUPON_MAX_COUNT      int            NOT NULL DEFAULT 0,
    COUPON_GENERATE_COUNT int            NOT NULL DEFAULT 0,
    CREATE_USER           nvarchar(50)   NULL,
    CREATE_TIME           datetime       NULL,
    COUPON_SUM_LIMIT      decimal(20,2)  NOT NULL DEFAULT 0,
    START_TIME            datetime       NOT NULL,
    END_TIME              datetime       NOT NULL,
    COUPON_TYPE           int            NOT NULL DEFAULT 0,
    PRODUCT_ID            varchar(50)    NULL,
    Category              varchar(50)    NULL,
    Note                  nvarchar(500)  NOT NULL DEFAULT ''
);
GO

CREATE TABLE WEB_COUPON_SUB_BATCH (
    BATCH_SUB_ID varchar(6) NOT NULL PRIMARY KEY,
    BATCH_ID     varchar(6) NOT NULL
);
GO

CREATE TABLE WEB_COUPON_USER (
    COUPON_ID varchar(10) NOT NULL,
    USER_ID   int         NOT NULL
);
GO

CREATE TABLE WEB_COUPON_ORDER (
    COUPON_ID  varchar(16)    NOT NULL,
    BATCH_ID   varchar(6)     NULL,
    ORDER_ID   varchar(25)    NOT NULL,
    USED_VALUE decimal(20,2)  NOT NULL DEFAULT 0,
    USED_TIME  datetime       NULL
);
GO

-- CARD_VALUE is decimal: it is read with GetDecimal and (decimal).
CREATE TABLE WEB_GIFT_CARD (
    CARD_ID        varchar(16)    NOT NULL PRIMARY KEY,
    BATCH_ID       varchar(6)     NOT NULL,
    CARD_VALUE     decimal(20,2)  NOT NULL DEFAULT 0,
    CREATE_TIME    datetime       NOT NULL DEFAULT getdate(),
    START_TIME     datetime       NOT NULL,
    END_TIME       datetime       NOT NULL,
    IS_ACTIVATED   bit            NULL,
    USER_ID        int            NULL,
    ACTIVATED_TIME datetime       NULL
);
GO

CREATE TABLE WEB_GIFTCARD_USED_HISTORY (
    ID           int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    GIFT_CARD_ID varchar(25)    NOT NULL,
    ORDER_ID     varchar(25)    NOT NULL,
    VALUE        decimal(20,2)  NOT NULL DEFAULT 0,
    CRATE_TIME   datetime       NOT NULL DEFAULT getdate(),
    DELETED      bit            NOT NULL DEFAULT 0,
    USER_ID      int            NULL
);
GO

-------------------------------------------------------------------------------- admin, discounts

CREATE TABLE AdminMenu (
    Id       int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    MenuName nvarchar(100)  NULL,
    ParentID int            NOT NULL DEFAULT 0,
    IsShow   bit            NOT NULL DEFAULT 1,
    PageUrl  nvarchar(200)  NULL
);
GO

CREATE TABLE Discount (
    Id                   int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name                 nvarchar(200)  NULL,
    DiscountTypeId       int            NOT NULL DEFAULT 0,
    UsePercentage        bit            NOT NULL DEFAULT 0,
    DiscountPercentage   decimal(20,2)  NOT NULL DEFAULT 0,
    DiscountAmount       decimal(20,2)  NOT NULL DEFAULT 0,
    StartDate            datetime       NULL,
    EndDate              datetime       NULL,
    UseCoupon            bit            NOT NULL DEFAULT 0,
    DiscountLimitationId int            NOT NULL DEFAULT 0,
    LimitationTimes      int            NOT NULL DEFAULT 0,
    AddUser              nvarchar(50)   NULL,
    AddDate              datetime       NULL
);
GO

-------------------------------------------------------------------------------- views

-- Products with the names of their branch, department, sort, sub-sort and brand.
CREATE VIEW v_product AS
SELECT p.PRODID AS prodid, p.PRODNAME AS prodname, p.PRICE AS price, p.XSPRICE AS xsprice, p.STOCK AS stock,
       p.BRANDID AS brandid, p.BRANCHID AS branchid, p.DEPARTMENTID AS departmentid, p.SORTID AS sortid,
       p.SORTSUBID AS sortsubid, b.BRANCH AS branchname, d.DEPARTMENT AS deptname, s.SORT AS sortname,
       ss.SORTSUB AS sortsubname, br.BRAND AS brandname, p.CLICK_COUNT AS click_count, p.SHOW AS show,
       p.DESCRIPTION AS description, p.ADDDATE AS adddate, p.TAG AS Tag, p.IS_GIFT, p.IS_SALE, p.LIMIT_TYPE,
       p.ImageTag, p.SubName, p.SubNameStartDate, p.SubNameEndDate, p.SaleRegion, p.GROSSWEIGH AS grossweigh,
       p.MiniSaleUnit
FROM ERP_PRODUCT p
LEFT JOIN ERP_BRANCH b ON b.BRANCHID = p.BRANCHID
LEFT JOIN ERP_DEPARTMENT d ON d.BRANCHID = p.BRANCHID AND d.DEPARTMENTID = p.DEPARTMENTID
LEFT JOIN ERP_SORT s ON s.BRANCHID = p.BRANCHID AND s.DEPARTMENTID = p.DEPARTMENTID AND s.SORTID = p.SORTID
LEFT JOIN ERP_SORT_SUB ss ON ss.BRANCHID = p.BRANCHID AND ss.DEPARTMENTID = p.DEPARTMENTID
                         AND ss.SORTID = p.SORTID AND ss.SORTSUBID = p.SORTSUBID
LEFT JOIN ERP_BRAND br ON br.BRANDID = p.BRANDID;
GO

-- One row per order line, with the order's header columns (FREIGHT is int).
CREATE VIEW v_order AS
SELECT o.ORDER_ID, d.PRODUCT_ID, d.PRODUCT_NAME, d.VPRICE, d.PRICE, d.COUNT, d.PROMOTION_ID,
       o.USER_ID, o.USER_NAME, o.CONSIGNEE, o.TELPHONE, o.MOBILE, o.PROVINCE, o.CITY, o.AREA, o.ADDRESS,
       o.SUM_MONEY, o.FREIGHT, o.SUM_PAY, o.SUM_PAIED, o.SOURCE, o.PAY_TYPE_ID, o.PAY_TYPE, o.PAY_TYPE_SUB_ID,
       o.DELIVER_TIME, o.STATUS, o.CREATE_TIME, o.ORDER_TYPE, o.COUPON_ID, o.DISCOUNT_SUM, o.COUPON_VALUE,
       o.ORDER_NOTE, o.GIFT_CARD_ID, o.GIFT_CARD_VALUE, o.IFPAY
FROM WEB_ORDER o
INNER JOIN WEB_ORDER_DETAIL d ON d.ORDER_ID = o.ORDER_ID;
GO
