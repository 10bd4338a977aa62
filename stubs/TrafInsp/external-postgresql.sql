-- Stand-in gateway's external database on PostgreSQL: the tables that the reports read, with
-- the ServerID of the gateway that wrote each row.
create table UsersAndGroups (GUID uuid, ServerID integer, DisplayName text, UserName text,
    OwnerGroup uuid, IsGroup integer default 0, IsAccGroup integer default 0, Tariff uuid);
create table ContentCategory (ContentCategoryId integer, ServerID integer, DisplayName text);
create table RatingLog (GUID uuid, ServerID integer, Engine integer, Time timestamp, UserGUID uuid,
    Host text, ContentName text, IsBlocked integer, FilterName text, Size integer,
    RequestCount integer);
create table RatingItem (LogRef uuid, ServerID integer, ContentId integer);
create table SMTPTraceLog (ServerID integer, Time timestamp, ClientIP text, SMTPRecv text,
    SMTPSend text, Rx integer, Tx integer, "rule" text, Action text, Weigh integer,
    Tag text, MessId text);
