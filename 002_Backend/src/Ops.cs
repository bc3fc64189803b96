/*
 * Keeps customer orders in one table of a SQLite file named in app settings, over a single
 * connection that is opened when first needed and then reused. Each database method disposes and
 * replaces the shared command before running its own SQL, so only one command is live at a time.
 * Orders enter with status 1, CancelOrder sets 0, and ReadOpenOrders sets 2 on the orders it
 * returns, so each open order is handed out once. Except in ClearDatabase, failures come back as
 * strings beginning "ERROR:" rather than as exceptions, and callers must check for that prefix.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Globalization;
using System.IO;

namespace Backend
{
    public class Ops : IDisposable
    {
        /// <summary>
        /// Shared by every query method, each of which disposes the previous command before
        /// assigning a new one.
        /// </summary>
        string dbFile = null;
        string dbSource = null;
        SQLiteConnection dbConn = null;
        SQLiteCommand dbCmd = null;

        public Ops()
        {
            // The constructor throws if the file is absent, but the connection is only opened
            // later by OpenConnection.
            this.dbFile = ConfigurationManager.AppSettings["dbFileFullPath"];
            if (!File.Exists(dbFile))
                throw new FileNotFoundException("Missing db file: " + dbFile);
            this.dbSource = "DataSource={0}".FormatEx(dbFile);
            this.dbConn = new SQLiteConnection(dbSource);
        }

        public string PostOrder(string ip, string jorder, string jadr)
        {
            try
            {
                long rowid = 0;
                // The total is computed before the database is touched, so malformed order JSON
                // ends in the generic catch with nothing inserted.
                double total = TotalCost(jorder);
                // The positional insert expects six columns in this order: ip, order, address,
                // status, total and creation time.
                string cmd = "insert into orders values(@ip, @order, @adr, 1, @total, datetime());";
                OpenConnection();
                this.dbCmd?.Dispose();
                this.dbCmd = new SQLiteCommand(cmd, this.dbConn);
                this.dbCmd.Parameters.AddWithValue("@ip", ip ?? string.Empty);
                this.dbCmd.Parameters.AddWithValue("@order", jorder);
                this.dbCmd.Parameters.AddWithValue("@adr", jadr ?? string.Empty);
                this.dbCmd.Parameters.AddWithValue("@total", total);
                // rowid stays 0 unless exactly one row was inserted, so "0" means nothing was
                // stored.
                if (this.dbCmd.ExecuteNonQuery() == 1) rowid = this.dbConn.LastInsertRowId;
                return rowid.ToString();
            }
            catch (SQLiteException e) { return GetErrorMsg(e.Message, e.StackTrace); }
            catch (Exception e) { return GetErrorMsg(e.Message, e.StackTrace); }
        }

        public string MonitorOrder(long rowid)
        {
            try
            {
                string cmd = "select status from orders where rowid = {0};".FormatEx(rowid);
                OpenConnection();
                this.dbCmd?.Dispose();
                this.dbCmd = new SQLiteCommand(cmd, this.dbConn);
                // When no row has this rowid, ExecuteScalar yields null and ToString throws, which
                // the generic catch turns into an error string.
                return this.dbCmd.ExecuteScalar().ToString();
            }
            catch (SQLiteException e) { return GetErrorMsg(e.Message, e.StackTrace); }
            catch (Exception e) { return GetErrorMsg(e.Message, e.StackTrace); }
        }

        public string CancelOrder(long rowid)
        {
            try
            {
                // Returns "OK" even when no row matches the rowid.
                string cmd = "update orders set status = 0 where rowid = @rowid;";
                OpenConnection();
                this.dbCmd?.Dispose();
                this.dbCmd = new SQLiteCommand(cmd, this.dbConn);
                this.dbCmd.Parameters.AddWithValue("@rowid", rowid);
                this.dbCmd.ExecuteNonQuery();
                return "OK";
            }
            catch (SQLiteException e) { return GetErrorMsg(e.Message, e.StackTrace); }
            catch (Exception e) { return GetErrorMsg(e.Message, e.StackTrace); }
        }

        public string UpdateOrder(long rowid, int status)
        {
            try
            {
                string cmd = "update orders set status = {0} where rowid = {1};".FormatEx(status, rowid);
                OpenConnection();
                this.dbCmd?.Dispose();
                this.dbCmd = new SQLiteCommand(cmd, this.dbConn);
                // The result is the number of rows changed, so "0" means the rowid was not found.
                return this.dbCmd.ExecuteNonQuery().ToString();
            }
            catch (SQLiteException e) { return GetErrorMsg(e.Message, e.StackTrace); }
            catch (Exception e) { return GetErrorMsg(e.Message, e.StackTrace); }
        }

        public string ReadOpenOrdersCount()
        {
            try
            {
                string cmd = "select count(*) from orders where status = 1;";
                OpenConnection();
                this.dbCmd?.Dispose();
                this.dbCmd = new SQLiteCommand(cmd, this.dbConn);
                return this.dbCmd.ExecuteScalar().ToString();
            }
            catch (SQLiteException e) { return GetErrorMsg(e.Message, e.StackTrace); }
            catch (Exception e) { return GetErrorMsg(e.Message, e.StackTrace); }
        }

        public string ReadOpenOrders()
        {
            try
            {
                // "rowid,*" puts rowid at index 0 and shifts the table's own columns up by one,
                // which places order at index 2 and address at index 3.
                int orderColumn = 2;
                int addressColumn = 3;
                string cmd = "select rowid,* from orders where status = 1 order by dtc asc;";
                List<long> ids = new List<long>();
                long id = 0;
                string order = null;
                string address = null;
                List<OpenOrder> openOrders = new List<OpenOrder>();
                OpenConnection();
                this.dbCmd?.Dispose();
                this.dbCmd = new SQLiteCommand(cmd, this.dbConn);
                SQLiteDataReader reader = this.dbCmd.ExecuteReader();
                while (reader.Read())
                {
                    id = reader.GetInt64(0);
                    ids.Add(id);
                    // Null order or address columns are reported as "n/a" rather than failing the
                    // read.
                    order = reader.IsDBNull(orderColumn) ? "n/a" : reader.GetString(orderColumn);
                    address = reader.IsDBNull(addressColumn) ? "n/a" : reader.GetString(addressColumn);
                    openOrders.Add(new OpenOrder(id, order, address));
                }
                reader.Close();
                string ids_delimited = string.Join<long>(",", ids);
                // Ids 4 and 7 give "rowid in (4,7)", which moves those orders to status 2 so later
                // calls leave them out.
                cmd = "update orders set status = 2 where rowid in ({0});".FormatEx(ids_delimited);
                this.dbCmd?.Dispose();
                using(this.dbCmd = new SQLiteCommand(cmd, this.dbConn))
                {
                    this.dbCmd.ExecuteNonQuery();
                }
                // Produces a JSON array of objects with RowID, Order and Address fields, oldest
                // first because of the dtc ordering.
                return JsonConvert.SerializeObject(openOrders);
            }
            catch (SQLiteException e) { return GetErrorMsg(e.Message, e.StackTrace); }
            catch (Exception e) { return GetErrorMsg(e.Message, e.StackTrace); }
        }

        public void Dispose()
        {
            // The command is disposed before the connection it runs on.
            if (this.dbCmd != null) this.dbCmd.Dispose();
            if (this.dbConn != null) this.dbConn.Dispose();
        }

        public double TotalCost(string json)
        {
            double total = 0.0;
            List<Order> orders = JsonConvert.DeserializeObject<List<Order>>(json);
            // Costs are parsed with the invariant culture, so "2.50" and "1.25" add up to 3.75
            // whatever the server locale; a cost that cannot be parsed throws FormatException.
            foreach (Order order in orders) total += Double.Parse(order.cost, CultureInfo.InvariantCulture);
            return total;           
        }

        public void OpenConnection()
        {
            // Opens only when the connection is not already open, so repeated calls reuse one
            // connection.
            if (this.dbConn.State != System.Data.ConnectionState.Open) this.dbConn.Open();
        }

        public string GetErrorMsg(string msg, string st)
        {
            return "ERROR: msg -> {0} ;;;; st -> {1}".FormatEx(msg, st);
        }

        public int ClearDatabase()
        {
            // Deletes every row and returns how many were removed; unlike the other methods it
            // lets exceptions propagate.
            string cmd = "delete from orders;";
            OpenConnection();
            this.dbCmd?.Dispose();
            this.dbCmd = new SQLiteCommand(cmd, this.dbConn);
            return this.dbCmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Matches one element of the order JSON; cost stays a string and is only converted in
    /// TotalCost.
    /// </summary>
    public class Order
    {
        public string lbl;
        public string cost;
    }
}
