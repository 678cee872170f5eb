/*
 * Connects this process to a single popup host over a local IPC channel, or makes this process the
 * host. Init drops any channels it holds, tries to reach an existing server, and becomes the
 * server only if that fails. In both cases GetPopupManager then returns the manager to call: a
 * proxy in a client, or a local instance in the server. A static object's finalizer unregisters
 * the channels when it is collected.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace Force.sharedPopups
{

    public class RemotingService
    {
        private static IpcChannel _ipcChannelServer;
        private static IpcChannel _ipcChannelClient;
        private static bool _isServer;
        private static ChannelCleanup _cleanup = new ChannelCleanup();

        private static bool CreateServer()
        {
            try
            {
                var props = new Dictionary<string, string>();
                props.Add("portName", "TestPortName");
                // Only callers running as the same Windows user are allowed to connect to the
                // channel.
                props.Add("authorizedGroup", WindowsIdentity.GetCurrent().Name);

                // Далеко не факт что последующий код до секурити сработает корректно
                var serverSinkProvider = new BinaryServerFormatterSinkProvider();
                // The Low filter level limits which types the binary formatter will deserialize
                // from callers.
                serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

                _ipcChannelServer = new IpcChannel(props, null, serverSinkProvider);

                ChannelServices.RegisterChannel(_ipcChannelServer, false);

                RemotingConfiguration.RegisterWellKnownServiceType(
                    typeof(RemotePopupManager),
                    "RemotePopupManager",
                    WellKnownObjectMode.Singleton);

                // The server calls its own instance directly instead of through the channel.
                _service = new RemotePopupManager();
            }
            catch (RemotingException)
            {
                // The channel may not exist yet if the constructor failed, so it is unregistered
                // only if it was created.
                if (_ipcChannelServer != null)
                    ChannelServices.UnregisterChannel(_ipcChannelServer);
                _ipcChannelServer = null;
                return false;
            }
            return true;
        }

        private static RemotePopupManager CreateClient()
        {
            try
            {
                _ipcChannelClient = new IpcChannel();

                ChannelServices.RegisterChannel(_ipcChannelClient, false);

                // GetObject only builds a proxy and does not contact the server; the Check call
                // below is the first real round trip.
                var myService =
                    (RemotePopupManager)Activator.GetObject(typeof(RemotePopupManager),
                        "ipc://TestPortName/RemotePopupManager");

                myService.Check();

                _service = myService;
                
                return myService;
            }
            catch (Exception)
            {
                ChannelServices.UnregisterChannel(_ipcChannelClient);
                _ipcChannelClient = null;
                return null;
            }
        }

        /// <summary>
        /// Free runs first so a retry after a lost connection does not register a second channel.
        /// </summary>
        public static void Init()
        {
            Free();

            var service = CreateClient();
            if(service==null)
            {
                _isServer = CreateServer();
            }
        }

        private static void Free()
        {
            if(_ipcChannelServer!=null)
                ChannelServices.UnregisterChannel(_ipcChannelServer);
            if (_ipcChannelClient != null)
                ChannelServices.UnregisterChannel(_ipcChannelClient);
            _ipcChannelServer = null;
            _ipcChannelClient = null;
        }

        private static RemotePopupManager _service;

        internal static RemotePopupManager GetPopupManager()
        {
            return _service;
        }
        /// <summary>
        /// Its only instance is held in a static field, so its finalizer runs when that field is
        /// collected.
        /// </summary>
        private sealed class ChannelCleanup
        {
            ~ChannelCleanup()
            {
                Free();
            }
        }
    }
}
