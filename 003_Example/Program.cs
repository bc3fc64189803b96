/*
 * Runs a fixed series of order calls on one Ops instance and prints each result to the console.
 * ClearDatabase runs before any order is posted, and the using block disposes Ops after the last
 * call.
 */
using System;
using Backend;

// Calls Ops as a caller would, on the copy of the shipped database in the output folder.
using (Ops ops = new Ops())
{
    string order = "[{\"lbl\":\"Pizza - Cheese - Regular\",\"cost\":\"18.99\"},{\"lbl\":\"Pizza - Pepperoni - Large\",\"cost\":\"23.99\"}]";
    string address = "{\"street\":\"Elm St 12\",\"city\":\"Zedton\",\"zcode\":\"00-000\"}";

    Console.WriteLine("ClearDatabase: " + ops.ClearDatabase());
    // long.Parse throws unless PostOrder returns a whole number, so the ids reused by later calls
    // must come back numeric.
    long id1 = long.Parse(ops.PostOrder("127.0.0.1", order, address));
    Console.WriteLine("PostOrder: " + id1);
    long id2 = long.Parse(ops.PostOrder("127.0.0.2", order, address));
    Console.WriteLine("PostOrder: " + id2);
    Console.WriteLine("PostOrder: " + ops.PostOrder("127.0.0.3", order, address));
    Console.WriteLine("ReadOpenOrdersCount: " + ops.ReadOpenOrdersCount());
    Console.WriteLine("CancelOrder " + id2 + ": " + ops.CancelOrder(id2));
    Console.WriteLine("MonitorOrder " + id2 + ": " + ops.MonitorOrder(id2));
    // TotalCost takes the order text, not an id; its costs sum to 42.98.
    Console.WriteLine("TotalCost: " + ops.TotalCost(order));
    Console.WriteLine("MonitorOrder " + id1 + ": " + ops.MonitorOrder(id1));
    Console.WriteLine("ReadOpenOrdersCount: " + ops.ReadOpenOrdersCount());
    Console.WriteLine("ReadOpenOrders: " + ops.ReadOpenOrders());
    // Printing the count again after ReadOpenOrders shows whether that read changes it.
    Console.WriteLine("ReadOpenOrdersCount: " + ops.ReadOpenOrdersCount());
    Console.WriteLine("UpdateOrder " + id1 + " to 3: " + ops.UpdateOrder(id1, 3));
    Console.WriteLine("MonitorOrder " + id1 + ": " + ops.MonitorOrder(id1));
}
