/* Stand-in for the maker's utils.dll, built as libutils.so for Mono. */
#include <stdio.h>
#include <string.h>

static char usbData[256];

/* "vendor:VVVV,product:PPPP" of this machine's first USB device, "" when it has none. */
const char *getUsbData(void)
{
    char vendor[16] = "", product[16] = "";
    FILE *f = fopen("/sys/bus/usb/devices/1-1/idVendor", "r");
    usbData[0] = 0;
    if (f) { if (!fscanf(f, "%15s", vendor)) vendor[0] = 0; fclose(f); }
    f = fopen("/sys/bus/usb/devices/1-1/idProduct", "r");
    if (f) { if (!fscanf(f, "%15s", product)) product[0] = 0; fclose(f); }
    if (vendor[0]) snprintf(usbData, sizeof usbData, "vendor:%s,product:%s", vendor, product);
    return usbData;
}

/* No window covers the desktop. */
int isShowingDesktop(void) { return 1; }
