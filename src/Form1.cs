using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Xml;

namespace ServiceConsumer
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>

	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox PictureContainer;
		private System.Windows.Forms.Label Title;
		private System.Windows.Forms.ComboBox Years;
		private System.Windows.Forms.StatusBar Status;
		private System.Windows.Forms.DataGrid Data;
		private System.Windows.Forms.Button ButtonGetChart;
		private System.Windows.Forms.Button ButtonGetData;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.PictureContainer = new System.Windows.Forms.PictureBox();
			this.Title = new System.Windows.Forms.Label();
			this.ButtonGetChart = new System.Windows.Forms.Button();
			this.Years = new System.Windows.Forms.ComboBox();
			this.Status = new System.Windows.Forms.StatusBar();
			this.ButtonGetData = new System.Windows.Forms.Button();
			this.Data = new System.Windows.Forms.DataGrid();
			((System.ComponentModel.ISupportInitialize)(this.Data)).BeginInit();
			this.SuspendLayout();
			// 
			// PictureContainer
			// 
			this.PictureContainer.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.PictureContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.PictureContainer.Location = new System.Drawing.Point(8, 40);
			this.PictureContainer.Name = "PictureContainer";
			this.PictureContainer.Size = new System.Drawing.Size(592, 248);
			this.PictureContainer.TabIndex = 0;
			this.PictureContainer.TabStop = false;
			// 
			// Title
			// 
			this.Title.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.Title.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Title.Location = new System.Drawing.Point(296, 8);
			this.Title.Name = "Title";
			this.Title.Size = new System.Drawing.Size(304, 24);
			this.Title.TabIndex = 1;
			this.Title.Text = "Sales Info";
			this.Title.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ButtonGetChart
			// 
			this.ButtonGetChart.Location = new System.Drawing.Point(192, 8);
			this.ButtonGetChart.Name = "ButtonGetChart";
			this.ButtonGetChart.Size = new System.Drawing.Size(88, 23);
			this.ButtonGetChart.TabIndex = 2;
			this.ButtonGetChart.Text = "Get chart...";
			this.ButtonGetChart.Click += new System.EventHandler(this.ButtonGetChart_Click);
			// 
			// Years
			// 
			this.Years.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Years.Location = new System.Drawing.Point(8, 8);
			this.Years.Name = "Years";
			this.Years.Size = new System.Drawing.Size(80, 21);
			this.Years.TabIndex = 3;
			// 
			// Status
			// 
			this.Status.Location = new System.Drawing.Point(0, 295);
			this.Status.Name = "Status";
			this.Status.Size = new System.Drawing.Size(608, 22);
			this.Status.TabIndex = 4;
			// 
			// ButtonGetData
			// 
			this.ButtonGetData.Location = new System.Drawing.Point(96, 8);
			this.ButtonGetData.Name = "ButtonGetData";
			this.ButtonGetData.Size = new System.Drawing.Size(88, 23);
			this.ButtonGetData.TabIndex = 5;
			this.ButtonGetData.Text = "Get data...";
			this.ButtonGetData.Click += new System.EventHandler(this.ButtonGetData_Click);
			// 
			// Data
			// 
			this.Data.DataMember = "";
			this.Data.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.Data.Location = new System.Drawing.Point(8, 40);
			this.Data.Name = "Data";
			this.Data.ReadOnly = true;
			this.Data.Size = new System.Drawing.Size(128, 248);
			this.Data.TabIndex = 6;
			this.Data.Visible = false;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(608, 317);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.Data,
																		  this.ButtonGetData,
																		  this.Status,
																		  this.Years,
																		  this.ButtonGetChart,
																		  this.Title,
																		  this.PictureContainer});
			this.MinimumSize = new System.Drawing.Size(408, 288);
			this.Name = "Form1";
			this.Text = "Accessing Northwind Sales Remote Service...";
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.Data)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void Form1_Load(object sender, System.EventArgs e)
		{	
			// Register channel and well known type.
			System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownClientType(typeof(XmlNet.CS.ServiceSalesProvider),
				"http://localhost/SalesReport/ServiceSalesProvider.rem");

			// Fill the available years in years.
			Years.Items.Add("1996");
			Years.Items.Add("1997");
			Years.Items.Add("1998");
			// Index 1 selects 1997; DropDownList keeps Years.Text one of these three, so
			// Convert.ToInt32 gets a valid number.
			Years.SelectedIndex = 1;

			// The grid shares the picture box's location, so matching size and anchor makes both
			// views fill the same area.
			Data.Size = PictureContainer.Size;
			Data.Anchor = PictureContainer.Anchor;

			UpdateStatus("Ready");
		}

		private void ButtonGetChart_Click(object sender, System.EventArgs e)
		{
			int year;

			// Get the year from the combobox
			year = Convert.ToInt32(Years.Text);

			UpdateStatus("Connecting to the service...");
			// new returns a remote proxy only because Form1_Load registered this type first.
			XmlNet.CS.ServiceSalesProvider SalesService = new XmlNet.CS.ServiceSalesProvider();

			UpdateStatus("Downloading image...");
			string EncodedXmlChart = SalesService.GetSalesReportBarChart(year);

			// Overwrites image.xml in the current working directory on every chart request.
			StreamWriter srDbg = new StreamWriter("image.xml");
			srDbg.Write(EncodedXmlChart);
			srDbg.Close();

			UpdateStatus("Decoding image...");

			Bitmap im = EncodedXmlToBitmap(EncodedXmlChart);

			// Hide `data' if visible.
			Data.Visible = false;

			// Show the bitmap on the picture container.
			PictureContainer.Visible = true;
			PictureContainer.SizeMode = PictureBoxSizeMode.StretchImage;
			Image previous = PictureContainer.Image;
			PictureContainer.Image = im;
			if(previous != null)
				previous.Dispose();
			Title.Text = "Sales Report for " + year.ToString();

			UpdateStatus("Done");
		}

		private void ButtonGetData_Click(object sender, System.EventArgs e)
		{
			int year;
			
			// Get the year from the combobox
			year = Convert.ToInt32(Years.Text);

			UpdateStatus("Connecting to the service...");
			XmlNet.CS.ServiceSalesProvider SalesService = new XmlNet.CS.ServiceSalesProvider();

			UpdateStatus("Downloading data...");
			DataSet dtSet = SalesService.GetSalesReport(year);

			// Hide picture container if visible.
			PictureContainer.Visible = false;

			// Show the table on Data.
			Data.Visible = true;
			// Only the first table is shown; a DataSet with no tables throws here.
			Data.DataSource = dtSet.Tables[0];
			Title.Text = "Sales Report for " + year.ToString();

			UpdateStatus("Done");

		}

		private Bitmap EncodedXmlToBitmap(string encImage)
		{
			// Stays null unless the root element is jpeg; the caller then shows an empty picture
			// box.
			Bitmap bm = null;

			// Create XML reader for the given string.
			StringReader sr = new StringReader(encImage);
			XmlTextReader xr = new XmlTextReader(sr);
			// With no resolver, DTDs and external entities named in the received XML are never
			// fetched.
			xr.XmlResolver = null;

			xr.Read();
			// Skips the XML declaration and whitespace so LocalName is the root element's name.
			xr.MoveToContent();

			if(xr.LocalName == "jpeg")
			{
				// Get the size of the data (`count' of the `binary.base64').
				int MemSize = Convert.ToInt32(xr["Size"].ToString());

				// Hex encoding takes two characters per byte, so the data cannot exceed half the input length.
				MemSize = Math.Min(MemSize, encImage.Length / 2);

				// Create byte array with that size.
				byte[] bt = new byte[MemSize];

				// Read Hex encoded binary.
				xr.ReadBinHex(bt, 0, MemSize);

				// Create a memory stream from the binary.
				MemoryStream ms = new MemoryStream();
				ms.Write(bt, 0, bt.Length);
				// Rewind after writing, or Bitmap would start reading at the end of the stream.
				ms.Position = 0;
			
				// Deserialize the memory stream to a bitmap; the stream stays open for the bitmap's lifetime.
				bm = new Bitmap(ms);
			}

			xr.Close();

			return bm;
		}

		private void UpdateStatus(string msg)
		{
			Status.Text = msg;
		}
	}
}
