using System.Net;

public interface IRouteChecker {
    bool ValidateRoute(IPAddress address, string host, IPAddress gateway);
    bool HasConflict(IPAddress address, string netmask, IPAddress gateway);
}
