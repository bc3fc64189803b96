/*
 * Unit tests for the Ops backend, run against a shared database that every test except
 * TotalCostTest first resets through InitDatabase to 14 known orders. Each test opens its own Ops
 * in a using block and checks what it returns, mostly strings that are compared as text or parsed
 * back to numbers. The expected values follow from the seeded data and the order field, so
 * changing either shifts them.
 */
using System;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Backend.Tests
{
    [TestClass()]
    public class OpsTests
    {
        /// <summary>
        /// Three items whose cost strings sum to 62.97 (18.99 + 23.99 + 19.99), the value
        /// TotalCostTest expects.
        /// </summary>
        private string order = "[{\"lbl\":\"Pizza - Cheese - Regular\",\"cost\":\"18.99\"},{\"lbl\":\"Pizza - Pepperoni - Large\",\"cost\":\"23.99\"},{\"lbl\":\"Pizza - Meat Lover's - Regular\",\"cost\":\"19.99\"}]";
        private string address = "{\"street\":\"Elm St 12\",\"city\":\"Zedton\",\"zcode\":\"00-000\"}";
        
        /// <summary>
        /// InitDatabase posts 8 orders from ip0 and 6 from ip1, 14 in total.
        /// </summary>
        private string ip0 = "127.0.0.100";
        private string ip1 = "203.0.113.2";

        [TestMethod()]
        public void PostOrderTest()
        {
            InitDatabase();
            long id = 0;
            using (Ops ops = new Ops())
            {
                string result = ops.PostOrder("100.100.100.100", order, address);
                id = long.Parse(result);
                
            }
            // After the 14 seeded orders, the new one is expected to get id 15.
            Assert.AreEqual(id, 15);
        }

        [TestMethod()]
        public void MonitorOrderTest()
        {
            int result = 0;
            Random rand = new Random();
            // Next excludes its upper bound, so the state is 0 to 4 and the row is 1 to 13.
            int newState = rand.Next(0 , 5);
            long row = rand.Next(1, 14);
            
            InitDatabase();
            using (Ops ops = new Ops())
            {
                ops.UpdateOrder(row, newState);

                result = int.Parse(ops.MonitorOrder(row));
            }
            Assert.AreEqual(newState, result);
        }

        [TestMethod()]
        public void CancelOrderTest()
        {
            InitDatabase();
            using (Ops ops = new Ops())
            {
                // Cancelling one of the 14 seeded orders leaves 13 open, and its monitored state
                // then reads as 0.
                Assert.AreEqual("OK", ops.CancelOrder(5));
                Assert.AreEqual("13", ops.ReadOpenOrdersCount());
                Assert.AreEqual("0", ops.MonitorOrder(5));
            }
        }

        [TestMethod()]
        public void ReadOpenOrdersCountTest()
        {
            int count = 0;
            InitDatabase();
            using (Ops ops = new Ops())
            {
                count = int.Parse(ops.ReadOpenOrdersCount());
            }
            Assert.AreEqual(count, 14);
        }

        [TestMethod()]
        public void ReadOpenOrdersTest()
        {
            string result = null;
            InitDatabase();
            using (Ops ops = new Ops())
            {
                result = ops.ReadOpenOrders();
            }
            // The expected length holds only for the text of the 14 orders that InitDatabase
            // seeds.
            Assert.AreEqual(result.Length, 3996);
        }

        [TestMethod()]
        public void TotalCostTest()
        {
            double result = 0;
            using (Ops ops = new Ops())
            {
                result = ops.TotalCost(order);
                // Prices carry a dot whatever the server's culture.
                CultureInfo culture = CultureInfo.CurrentCulture;
                // The culture is restored in finally so that a failed assertion does not leave the
                // thread on German formatting for later tests.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try { Assert.AreEqual(62.97, ops.TotalCost(order)); }
                finally { CultureInfo.CurrentCulture = culture; }
            }
            Assert.AreEqual(result, 62.97);
        }

        [TestMethod()]
        public void UpdateOrderTest()
        {
            int result = 0;
            Random rand = new Random();
            int newState = rand.Next(0, 5);
            long row = rand.Next(1, 14);
            InitDatabase();
            using (Ops ops = new Ops())
            {
                result = int.Parse(ops.UpdateOrder(row, newState));
            }
            // UpdateOrder's result is expected to read 1 for a row that exists.
            Assert.AreEqual(result, 1);
        }

        [TestMethod()]
        public void FailedCallReturnsErrorTextTest()
        {
            InitDatabase();
            using (Ops ops = new Ops())
            {
                // Failures come back as error text rather than exceptions, and the malformed post
                // adds no order, so the count stays 14.
                StringAssert.StartsWith(ops.PostOrder(ip0, "not json", address), "ERROR: msg -> ");
                StringAssert.Contains(ops.MonitorOrder(99), " ;;;; st -> ");
                Assert.AreEqual("14", ops.ReadOpenOrdersCount());
            }
        }

        /// <summary>
        /// Clears the database first so that every test starts from the same 14 orders, whatever
        /// order the tests run in.
        /// </summary>
        public void InitDatabase()
        {
            using (Ops ops = new Ops())
            {
                ops.ClearDatabase();
                int i = 0;
                while (i++ < 8)
                    ops.PostOrder(ip0, order, address);
                i = 0;
                while (i++ < 6)
                    ops.PostOrder(ip1, order, address);
            }
        }
    }
}
