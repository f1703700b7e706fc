/*
 * Stand-in for the Windows CE calls of coredll.dll (the phone's OS), built into
 * libcoredll.so beside VIO.exe so that Mono finds it for [DllImport("coredll.dll")].
 * Only the calls that VIO makes are here.
 */
#include <stdio.h>
#include <string.h>

/* Writes 20 bytes derived from /etc/machine-id combined with the application data. */
int GetDeviceUniqueID(unsigned char *appdata, int cbApplictionData, int dwDeviceIDVersion,
                      unsigned char *deviceIDOuput, unsigned int *pcbDeviceIDOutput)
{
    char machine_id[128] = "";
    FILE *file = fopen("/etc/machine-id", "r");
    if (file != NULL)
    {
        if (fgets(machine_id, sizeof(machine_id), file) == NULL)
        {
            machine_id[0] = '\0';
        }
        fclose(file);
    }

    /* FNV-1a over the machine id, then the application data; each output byte goes on from the last state. */
    unsigned int hash = 2166136261u;
    size_t length = strlen(machine_id);
    for (size_t i = 0; i < length; i++)
    {
        hash = (hash ^ (unsigned char)machine_id[i]) * 16777619u;
    }
    for (int i = 0; i < cbApplictionData; i++)
    {
        hash = (hash ^ appdata[i]) * 16777619u;
    }
    hash = (hash ^ (unsigned int)dwDeviceIDVersion) * 16777619u;
    for (int i = 0; i < 20; i++)
    {
        hash = (hash ^ (unsigned int)i) * 16777619u;
        deviceIDOuput[i] = (unsigned char)(hash >> 24);
    }
    *pcbDeviceIDOutput = 20;
    return 0;
}

/* The phone's screen saver timer: nothing to reset here. */
void SystemIdleTimerReset(void)
{
}

/* Tells on standard error what power state was asked for. */
int SetSystemPowerState(const char *psState, int StateFlags, int Options)
{
    fprintf(stderr, "SetSystemPowerState: state=%s flags=0x%08x options=%d\n",
            psState != NULL ? psState : "(null)", StateFlags, Options);
    return 0;
}
