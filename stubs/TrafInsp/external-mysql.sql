-- Stand-in gateway's external database on MySQL / MariaDB: the tables that the reports read, with
-- the ServerID of the gateway that wrote each row.
create table UsersAndGroups (GUID varchar(38), ServerID integer, DisplayName varchar(200), UserName varchar(200),
    OwnerGroup varchar(38), IsGroup integer default 0, IsAccGroup integer default 0, Tariff varchar(38));
create table ContentCategory (ContentCategoryId integer, ServerID integer, DisplayName varchar(200));
create table RatingLog (GUID varchar(38), ServerID integer, Engine integer, Time datetime, UserGUID varchar(38),
    Host varchar(255), ContentName varchar(200), IsBlocked integer, FilterName varchar(200), Size integer,
    RequestCount integer);
create table RatingItem (LogRef varchar(38), ServerID integer, ContentId integer);
create table SMTPTraceLog (ServerID integer, Time datetime, ClientIP varchar(50), SMTPRecv varchar(255),
    SMTPSend varchar(255), Rx integer, Tx integer, `rule` varchar(200), Action varchar(50), Weigh integer,
    Tag varchar(200), MessId varchar(255));
