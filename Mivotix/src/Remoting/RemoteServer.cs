/*
 * Hosts RemoteObject over .NET Remoting on port 8085 with binary formatting, on a background
 * thread. Start runs RunHttpChannel on a new thread. Stop raises the shared IsStop flag and waits
 * for that thread to end. RunTcpChannel runs the same loop over TCP, but Start never calls it.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels.Http;
using System.Threading;

namespace Mivotix.Remoting 
{
	public class RemoteServer	
	{
		private bool IsStop;
		Thread thread;
		public void Start()
		{
			IsStop = false;
			thread = new Thread(new ThreadStart(this.RunHttpChannel));		
			thread.Start();
		}
		public void Stop()
		{
			IsStop = true;
			// Blocks until the worker notices IsStop, which can take up to one second of its idle
			// sleep. Stop must follow Start, or thread is still null here.
			thread.Join();
			thread = null;
		}
		public void RunHttpChannel()
		{
			while(!IsStop)
			{
				try
				{

					ListDictionary props = new ListDictionary();
					props.Add("port", 8085);
					props.Add("clientConnectionLimit", 1000);

					HttpChannel scoHttpChannel = new HttpChannel(props, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider());
					ChannelServices.RegisterChannel(scoHttpChannel, false);
					// SingleCall makes the runtime build a new RemoteObject for each incoming
					// call, so no instance state carries over between calls.
					RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteObject),
						"RemoteObject", WellKnownObjectMode.SingleCall);
					while(!IsStop)
					{
						Thread.Sleep(1000);	
					}
					ChannelServices.UnregisterChannel(scoHttpChannel);
				}
				catch(Exception e)
				{
					Console.WriteLine(e.ToString());
					// A failed setup is printed and retried after three seconds until Stop is
					// called. The break below runs only after a clean shutdown.
					Thread.Sleep(3000);
					continue;
				}
				break;
			}
		}

		public void RunTcpChannel()
		{
			while(!IsStop)
			{
				try
				{

					ListDictionary props = new ListDictionary();
					props.Add("port", 8085);
					props.Add("clientConnectionLimit", 1000);

					TcpChannel scoTcpChannel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), new BinaryServerFormatterSinkProvider());
					ChannelServices.RegisterChannel(scoTcpChannel, false);
					RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteObject),
						"RemoteObject", WellKnownObjectMode.SingleCall);
					while(!IsStop)
					{
						Thread.Sleep(1000);	
					}
					ChannelServices.UnregisterChannel(scoTcpChannel);
				}
				catch(Exception e)
				{
					Console.WriteLine(e.ToString());
					Thread.Sleep(3000);
					continue;
				}
				break;
			}
		}
	}
}
