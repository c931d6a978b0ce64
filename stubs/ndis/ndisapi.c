/* Stand-in for ndisapi.dll, the native part of the device's network filter driver: the call that creates
 * the driver's registry keys. This machine has no such driver, so there is nothing to create; the managed
 * stand-in (DriverNative.cs) records what the program gives the driver. */
void CreateIntermediateAndStreamDriverRegistryKeys(void)
{
}
