-- Stand-in gateway database: the tables and columns that the portal's SQL names.
create table Settings (Name text primary key, Value text);
create table Authorizations (Address text primary key, UserGUID text, PermLevel integer not null);
create table UsersAndGroups (GUID text primary key, DisplayName text, UserName text, OwnerGroup text,
    IsGroup integer default 0, IsAccGroup integer default 0, Tariff text, ServerID integer default 0);
create table ContentCategory (ContentCategoryId integer primary key, DisplayName text);
create table RatingLog (GUID text primary key, ServerID integer default 0, Engine integer, Time text,
    UserGUID text, Host text, ContentName text, IsBlocked integer, FilterName text, Size integer,
    RequestCount integer);
create table RatingItem (LogRef text, ContentId integer);
create table SMTPTraceLog (ServerID integer default 0, Time text, ClientIP text, SMTPRecv text, SMTPSend text,
    Rx integer, Tx integer, Rule text, Action text, Weigh integer, Tag text, MessId text);
create table TariffDesc (GUID text primary key, DisplayName text, Currency text, Price real, PriceTime real,
    TimeDaily integer, ProxyCacheCorr integer, MailCorr integer, TxCorr integer, BillType integer,
    TrafExclude real, ServerID integer default 0);
create table UserTrafficLog (GUID text, Time text, Tariff text, StartSession text, RxBytes integer,
    TxBytes integer, CacheBytes integer, RxMailBytes integer, TxMailBytes integer, DayWork integer,
    TimeWork integer, ServerID integer default 0);
create table UserStopSessLog ("user" text, Tariff text, StartSession text, Price real, PriceTime real,
    TimeDaily integer, ProxyCacheCorr integer, MailCorr integer, TxCorr integer, BillType integer,
    TrafExclude real, ServerID integer default 0);
create table ExtCounterDesc (GUID text primary key, DisplayName text, ServerID integer default 0);
create table CounterTrafficLog (GUID text, Time text, RxBytes integer, TxBytes integer, ServerID integer default 0);
