/* Stand-in for Windows' wininet.dll, built as libwininet.so for Mono: this machine is connected
   when its routing table has a default route. */
#include <stdio.h>
#include <string.h>

#define INTERNET_CONNECTION_LAN 2

int InternetGetConnectedState(int *flags, int reserved)
{
    char line[256], iface[64];
    unsigned long dest;
    int connected = 0;
    FILE *routes = fopen("/proc/net/route", "r");
    *flags = 0;
    if (!routes) return 0;
    while (fgets(line, sizeof line, routes))
        if (sscanf(line, "%63s %lx", iface, &dest) == 2 && dest == 0) connected = 1;
    fclose(routes);
    if (connected) *flags = INTERNET_CONNECTION_LAN;
    return connected;
}
