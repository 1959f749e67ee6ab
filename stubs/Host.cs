// Stand-in host for the remote sales service: serves ServiceSalesProvider at
// http://localhost/SalesReport/ServiceSalesProvider.rem until stopped.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Threading;

namespace XmlNet.CS
{
	class Host
	{
		static void Main()
		{
			ChannelServices.RegisterChannel(new HttpChannel(80), false);
			RemotingConfiguration.ApplicationName = "SalesReport";
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(ServiceSalesProvider),
				"ServiceSalesProvider.rem", WellKnownObjectMode.SingleCall);
			Console.WriteLine("Serving");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
