/*
 * Drives a shown Form1 against the stub sales host, reaching its private fields, buttons and
 * decoder through reflection. ShownForm1 starts the host process and one form that every test in
 * Form1Tests shares, so each test sets the year it needs before clicking. Values seen at start are
 * captured in the fixture before any test runs.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using ServiceConsumer;
using Xunit;

// Starts the stub host and shows one Form1: its Load registers the client type, once per process.
public class ShownForm1 : IDisposable
{
	public Process Host = Process.Start(new ProcessStartInfo("mono", "SalesReport.exe") { UseShellExecute = false, RedirectStandardOutput = true });
	public Form1 Form = new Form1();
	public string YearAtStart, StatusAtStart;

	public ShownForm1()
	{
		// Blocks until the host prints its first line, so the remoting service is listening before
		// Show runs the form's Load.
		Host.StandardOutput.ReadLine();
		Form.Show();
		// Captured here because later clicks change the selected year and the status text.
		YearAtStart = Form1Tests.Field<ComboBox>(Form, "Years").Text;
		StatusAtStart = Form1Tests.Field<StatusBar>(Form, "Status").Text;
	}

	public void Dispose()
	{
		Form.Close();
		Host.Kill();
	}
}

public class Form1Tests : IClassFixture<ShownForm1>
{
	ShownForm1 shown;

	public Form1Tests(ShownForm1 shown) { this.shown = shown; }

	public static T Field<T>(Form1 form, string name)
	{
		// GetField returns null for an unknown name, so a misspelt name fails with a
		// NullReferenceException rather than a cast error.
		return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	void Click(string button, int yearIndex)
	{
		// Index 0 is 1996 and 2 is 1998, going by the item list the start test asserts.
		Field<ComboBox>(shown.Form, "Years").SelectedIndex = yearIndex;
		Field<Button>(shown.Form, button).PerformClick();
	}

	[Fact]
	public void StartListsTheYearsAndIsReady()
	{
		Assert.Equal(new object[] { "1996", "1997", "1998" }, Field<ComboBox>(shown.Form, "Years").Items.Cast<object>());
		Assert.Equal("1997", shown.YearAtStart);
		Assert.Equal("Ready", shown.StatusAtStart);
	}

	[Fact]
	public void GetDataShowsTheYearsMonthlyTotals()
	{
		Click("ButtonGetData", 0);
		DataTable table = (DataTable)Field<DataGrid>(shown.Form, "Data").DataSource;
		Assert.Equal(new object[] { 7, 2303.40m }, table.Rows[0].ItemArray);
		Assert.Equal(6, table.Rows.Count);
		Assert.True(Field<DataGrid>(shown.Form, "Data").Visible);
		Assert.Equal("Sales Report for 1996", Field<Label>(shown.Form, "Title").Text);
		Assert.Equal("Done", Field<StatusBar>(shown.Form, "Status").Text);
	}

	[Fact]
	public void GetChartSavesAndShowsTheJpeg()
	{
		// Deleting first means a successful Load proves that this click wrote the file.
		File.Delete("image.xml");
		Click("ButtonGetChart", 2);
		XmlDocument saved = new XmlDocument();
		saved.Load("image.xml");
		Assert.Equal("jpeg", saved.DocumentElement.Name);
		Assert.IsType<Bitmap>(Field<PictureBox>(shown.Form, "PictureContainer").Image);
		Assert.False(Field<DataGrid>(shown.Form, "Data").Visible);
		Assert.Equal("Sales Report for 1998", Field<Label>(shown.Form, "Title").Text);
	}

	[Fact]
	public void EncodedXmlToBitmapNeedsAJpegRootAndReadsNoMoreThanTheDataHolds()
	{
		MethodInfo decode = typeof(Form1).GetMethod("EncodedXmlToBitmap", BindingFlags.NonPublic | BindingFlags.Instance);
		Assert.Null(decode.Invoke(shown.Form, new object[] { "<png Size=\"2\">FFD8</png>" }));
		string chart = new XmlNet.CS.ServiceSalesProvider().GetSalesReportBarChart(1997);
		// Claims int.MaxValue bytes while the hex holds far fewer, and decoding must still yield a
		// Bitmap.
		string overclaimed = Regex.Replace(chart, "Size=\"\\d+\"", "Size=\"2147483647\"");
		Assert.IsType<Bitmap>(decode.Invoke(shown.Form, new object[] { overclaimed }));
	}
}
