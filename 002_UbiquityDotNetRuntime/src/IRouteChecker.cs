using System.Net;

public interface IRouteChecker {
    bool ValidateRoute(IPAddress address, string host, IPAddress gateway);
}
