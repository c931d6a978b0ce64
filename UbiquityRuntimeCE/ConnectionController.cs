/*
 * Turns server commands arriving as ServerConfig messages into start and stop requests on the
 * ServiceManagerAccess singleton, and reports the outcomes back to the PeerSession as
 * notifications. Each request carries a StatusEventArgs with OnControlMessageComplete attached, so
 * later state changes flow into onCompleted or onAborted. If a start call returns false, the
 * completion path runs at once instead. The tag taken from a start request is kept in m_connection
 * and attached to the next stop request, so a stop targets the server started last. Reset stops
 * first and then can ask the peer for its configuration with a Query command.
 */
using System;
using System.Collections.Generic;

sealed class ConnectionController
{
    public ConnectionController( PeerSession service, SupportClient resources )
    {
        m_service = service;
        m_resources = resources;
        m_connection = null;
    }

    public static bool HasService()
    {
        return ServiceRegistry.IsServiceRunning();
    }

    public static List<string> GetServiceNames()
    {
        return ServiceRegistry.GetServiceNames();
    }

    /// <summary>
    /// Always stops before the optional query; before any start, m_connection is still null, so the
    /// stop request carries a null tag.
    /// </summary>
    public void Reset( bool start_service )
    {
        StopServer();

        if( start_service )
        {
            ServerConfig query_message = new ServerConfig();
            query_message.Command = CommandKind.Query;
            m_service.SendNotification( MessageKind.ServerCommand, query_message );
        }
    }

    public void HandleCommand( ServerConfig sm )
    {
        // Only Start and Stop are acted on; every other command is silently ignored.
        switch( sm.Command )
        {
            case CommandKind.Start:
            {
                // The requested address is logged before the start request is built.
                m_resources.OperationLog.AppendInfoLine( m_service, sm.Address );
                ProcessStart( sm );
                break;
            }
            case CommandKind.Stop:
            {
                m_resources.OperationLog.AppendErrorLine( m_service, sm.Address );
                ProcessStop( sm );
                break;
            }
        }
    }

    private void ProcessStart( ServerConfig sm )
    {
        StatusEventArgs start_message = new StatusEventArgs();
        start_message.AddStateChangedHandler( new EventHandler<StatusEventArgs>( OnControlMessageComplete ) );
        start_message.SetSettings( CreateServerSettings( sm ) );

        // When this returns false, the outcome is processed synchronously below instead of through
        // the state-changed handler.
        bool started = ServiceManagerAccess.GetInstance().StartServer( start_message );

        // The tag is read whether or not the start succeeded, so m_connection is replaced even
        // after a failed start and that value is what the next StopServer sends.
        m_connection = start_message.GetTag();

        if( !started )
        {
            // roll in with the completion processing
            onCompleted( start_message );
        }
    }

    private void ProcessStop( ServerConfig sm )
    {
        StopServer();
    }

    private void StopServer()
    {
        StatusEventArgs stop_message = new StatusEventArgs();
        stop_message.AddStateChangedHandler( new EventHandler<StatusEventArgs>( OnControlMessageComplete ) );
        // Ties this stop to the connection recorded by the last ProcessStart.
        stop_message.SetTag( m_connection );

        bool stopped = ServiceManagerAccess.GetInstance().StopServer( stop_message );

        if( !stopped )
        {
            onAborted( stop_message );
        }
    }

    object m_connection;
    SupportClient m_resources;
    PeerSession m_service;

    /// <summary>
    /// Only the Completed and Aborted modes are acted on; any other mode is ignored.
    /// </summary>
    private void OnControlMessageComplete( object sender, StatusEventArgs e )
    {
        if( e.GetMode() == ControllerState.Completed )
        {
            onCompleted( e );
            return;
        }

        if( e.GetMode() == ControllerState.Aborted )
        {
            onAborted( e );
        }
    }

    /// <summary>
    /// The result is checked first: each of the three failure results sends its matching command
    /// with the requested address and returns, so the state switch is skipped. For example, a
    /// PortInUse result sends only PortInUse, even if the state is Running. Otherwise, StartPending
    /// sends a localized Title and Running sends Started with the address; other states send
    /// nothing.
    /// </summary>
    private void onCompleted( StatusEventArgs cc )
    {
        switch( cc.GetResult() )
        {
            case ServerStartResult.ServerAlreadyRunning:
            {
                ServerConfig status_message = new ServerConfig();
                status_message.Command = CommandKind.AlreadyRunning;
                status_message.Address = cc.GetSettings().Address;
                m_service.SendNotification( MessageKind.ServerCommand, status_message );
                return;
            }
            case ServerStartResult.PortInUse:
            {
                ServerConfig stop_message = new ServerConfig();
                stop_message.Command = CommandKind.PortInUse;
                stop_message.Address = cc.GetSettings().Address;
                m_service.SendNotification( MessageKind.ServerCommand, stop_message );
                return;
            }
            case ServerStartResult.CreateConnectionFailed:
            {
                ServerConfig stop_message = new ServerConfig();
                stop_message.Command = CommandKind.CreateConnectionFailed;
                stop_message.Address = cc.GetSettings().Address;
                m_service.SendNotification( MessageKind.ServerCommand, stop_message );
                return;
            }
        }

        switch( cc.GetState() )
        {
            case ServiceState.StartPending:
            {
                Title pending_message = new Title();
                pending_message.Text = LocalizationResources.AppResources.ProcessingStarting;
                m_service.SendNotification( MessageKind.Title, pending_message );
                break;
            }
            case ServiceState.Running:
            {
                ServerConfig completed_message = new ServerConfig();
                completed_message.Command = CommandKind.Started;
                completed_message.Address = cc.GetSettings().Address;
                m_service.SendNotification( MessageKind.ServerCommand, completed_message );
                break;
            }
        }
    }

    private void onAborted( StatusEventArgs cc )
    {
    }

    /// <summary>
    /// Builds server-role options from the peer's config; the timeout is fixed in code, not taken
    /// from config.
    /// </summary>
    private ServerConnectionOptions CreateServerSettings( ServerConfig config )
    {
        ServerConnectionOptions ci = new ServerConnectionOptions();
        ci.Mode = ConnectionRole.Server;
        ci.Address = config.Address;
        ci.TimeoutMillisec = 7777;
        // These enum casts copy the numeric values straight across, so the numbers in the config
        // must match the target enums.
        ci.DataMode = (DataMode) config.DataMode;
        ci.SerialPort = config.SerialPort;
        ci.SerialBaudRate = config.SerialBaudRate;
        ci.SerialDataBits = config.SerialDataBits;
        ci.SerialReadTimeout = config.SerialReadTimeout;
        ci.SerialParity = (System.IO.Ports.Parity) config.SerialParity;
        ci.SerialStopBits = (System.IO.Ports.StopBits) config.SerialStopBits;
        ci.SerialHandshake = (HandshakeMode) config.SerialHandshake;
        // The network filter rule and notify port come from the settings store, not from the
        // peer's config.
        ci.IPAddressRule = SettingsStore.GetInstance().GetIntSetting( LocalizationResources.AppResources.NetworkFilterRegKey, 0 );
        ci.NotifyPort = SettingsStore.GetInstance().GetIntSetting( LocalizationResources.AppResources.NotifyPortRegKey, 2 );
        return ci;
    }
}
