-- Kafaala System database, for PostgreSQL behind the SQL Server stand-in (stubs/sqlserver).
-- Each stored procedure that the code calls is the function of the same name.

CREATE TABLE Customers (
    CustomerID serial PRIMARY KEY,
    AccountNo bigint NOT NULL UNIQUE,
    CustomerName varchar(200) NOT NULL
);

CREATE TABLE Deposits (
    AccountNo bigint NOT NULL REFERENCES Customers (AccountNo),
    DepositDate date NOT NULL,
    USD numeric(18, 4) NOT NULL DEFAULT 0,
    ZAR numeric(18, 4) NOT NULL DEFAULT 0
);

CREATE TABLE ExceptionLog (
    EventId serial PRIMARY KEY,
    LogDateTime timestamp,
    Source text,
    Message text,
    QueryString text,
    TargetSite text,
    StackTrace text,
    ServerName text,
    RequestURL text,
    UserAgent text,
    UserIP text,
    UserAuthentication text,
    UserName text
);

CREATE FUNCTION sp_GetAllCustomers() RETURNS SETOF Customers AS $$
    SELECT * FROM Customers ORDER BY CustomerID
$$ LANGUAGE sql;

CREATE FUNCTION sp_GetCustomerByID(CustomerID int) RETURNS SETOF Customers AS $$
    SELECT * FROM Customers WHERE Customers.CustomerID = $1
$$ LANGUAGE sql;

CREATE FUNCTION sp_GetDepositStatement(StartDate timestamp, EndDate timestamp, AccountNo bigint)
RETURNS TABLE (AccountLabel text, DepositDate date, USD numeric, ZAR numeric) AS $$
    SELECT c.AccountNo || ' - ' || c.CustomerName, d.DepositDate, d.USD, d.ZAR
    FROM Deposits d JOIN Customers c ON c.AccountNo = d.AccountNo
    WHERE d.DepositDate BETWEEN $1::date AND $2::date AND ($3 IS NULL OR d.AccountNo = $3)
    ORDER BY d.DepositDate, c.AccountNo
$$ LANGUAGE sql;

CREATE FUNCTION sp_LogExceptionToDB(Source text, LogDateTime timestamp, Message text, QueryString text,
    TargetSite text, StackTrace text, ServerName text, RequestURL text, UserAgent text, UserIP text,
    UserAuthentication text, UserName text, OUT EventId int) AS $$
    INSERT INTO ExceptionLog (Source, LogDateTime, Message, QueryString, TargetSite, StackTrace, ServerName,
        RequestURL, UserAgent, UserIP, UserAuthentication, UserName)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12)
    RETURNING EventId
$$ LANGUAGE sql;
