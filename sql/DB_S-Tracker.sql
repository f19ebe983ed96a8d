-- Creates the database DB_S-Tracker and the tables that the program reads and writes.
-- Packing3 is filled by the line's earlier station; this script only creates it.
CREATE DATABASE [DB_S-Tracker];
GO

USE [DB_S-Tracker];
GO

CREATE TABLE Packing3 (
    Packing3_QRCode nvarchar(max),
    Packing3_SKU nvarchar(50),
    Packing3_spare2 nvarchar(50)
);
GO

CREATE TABLE Packing4 (
    Packing4_Maker nvarchar(50),
    Packing4_Operator nvarchar(50),
    Packing4_Production_Date nvarchar(30),
    Packing4_Master_Quantity nvarchar(10),
    Packing4_SKU nvarchar(50),
    Packing4_QUAVILOR_LOT nvarchar(20),
    Packing4_Packing_Count nvarchar(10),
    Packing4_QUAVILOR_LOT_Count nvarchar(30),
    Packing4_QRcode nvarchar(max),
    Packing4_Scan nvarchar(10),
    Packing4_Result nvarchar(10)
);
GO
