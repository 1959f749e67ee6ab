// Stand-in for the remote sales service that Form1 calls: computes each answer from orders.csv.
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace XmlNet.CS
{
	public class ServiceSalesProvider : MarshalByRefObject
	{
		// The year's sales totalled per month, in the order of orders.csv (date,amount per line).
		public DataSet GetSalesReport(int year)
		{
			DataTable table = new DataTable("Sales");
			table.Columns.Add("Month", typeof(int));
			table.Columns.Add("Total", typeof(decimal));
			table.PrimaryKey = new DataColumn[] { table.Columns["Month"] };

			foreach(string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "orders.csv")))
			{
				string[] fields = line.Split(',');
				DateTime date = DateTime.Parse(fields[0], CultureInfo.InvariantCulture);
				if(date.Year != year)
					continue;
				DataRow row = table.Rows.Find(date.Month) ?? table.Rows.Add(date.Month, 0m);
				row["Total"] = (decimal)row["Total"] + decimal.Parse(fields[1], CultureInfo.InvariantCulture);
			}

			DataSet dataSet = new DataSet("SalesReport");
			dataSet.Tables.Add(table);
			return dataSet;
		}

		// The same totals as a bar chart, sent as <jpeg Size="byte count">hex digits</jpeg>.
		public string GetSalesReportBarChart(int year)
		{
			DataTable table = GetSalesReport(year).Tables[0];
			decimal max = 1;
			foreach(DataRow row in table.Rows)
				max = Math.Max(max, (decimal)row["Total"]);

			Bitmap chart = new Bitmap(600, 250);
			Graphics g = Graphics.FromImage(chart);
			g.Clear(Color.White);
			foreach(DataRow row in table.Rows)
			{
				int month = (int)row["Month"];
				int height = (int)(220 * (decimal)row["Total"] / max);
				g.FillRectangle(Brushes.SteelBlue, month * 48 - 30, 230 - height, 36, height);
				g.DrawString(month.ToString(), SystemFonts.DefaultFont, Brushes.Black, month * 48 - 20, 233);
			}
			g.Dispose();

			MemoryStream ms = new MemoryStream();
			chart.Save(ms, ImageFormat.Jpeg);
			byte[] bytes = ms.ToArray();
			return "<jpeg Size=\"" + bytes.Length + "\">" + BitConverter.ToString(bytes).Replace("-", "") + "</jpeg>";
		}
	}
}
