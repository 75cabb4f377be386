/*
 * Host stand-in, not the program: replaces the Windows entry points (kernel32, advapi32, user32,
 * ntdll) that VeltaTro's parts call, so that they run under Mono on a machine without Windows,
 * firmware or SMI driver. Its state lies in the folder that VELTATRO_HOST_DIR names:
 *   smbios.bin         the SMBIOS table that GetSystemFirmwareTable returns
 *   smbios_version     "major minor" of that table (3 0 when absent)
 *   smi, smi_denied    the SMI device is present, or its access is denied (else: not found)
 *   bios_information, svp_information   what the driver answers to those requests
 *   cmos               the CMOS bytes that the driver reads and writes
 *   power              "ACLineStatus BatteryFlag BatteryLifePercent"
 *   calls.log          the power and shutdown calls, one a line (nothing is shut down)
 * Errors are reported through errno, which Mono hands to Marshal.GetLastWin32Error.
 */
#include <errno.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_GEN_FAILURE 31
#define SMI_HANDLE ((void *)0x5A1)

static const char *path(const char *name)
{
    static char buffer[4096];
    const char *dir = getenv("VELTATRO_HOST_DIR");
    snprintf(buffer, sizeof buffer, "%s/%s", dir ? dir : ".", name);
    return buffer;
}

/* Reads up to size bytes of a file of the folder; -1 when it is absent. */
static long read_file(const char *name, void *data, long size)
{
    FILE *file = fopen(path(name), "rb");
    if (!file)
        return -1;
    long length = (long)fread(data, 1, size, file);
    fclose(file);
    return length;
}

static void record(const char *format, ...)
{
    FILE *file = fopen(path("calls.log"), "a");
    if (file) {
        va_list args;
        va_start(args, format);
        vfprintf(file, format, args);
        va_end(args);
        fputc('\n', file);
        fclose(file);
    }
}

uint32_t GetSystemFirmwareTable(uint32_t signature, uint32_t id, uint8_t *buffer, uint32_t size)
{
    static uint8_t table[65536];
    long length = read_file("smbios.bin", table, sizeof table);
    if (length < 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    uint32_t needed = 8 + (uint32_t)length;
    if (buffer && size >= needed) {
        int major = 3, minor = 0;
        FILE *file = fopen(path("smbios_version"), "r");
        if (file) {
            if (fscanf(file, "%d %d", &major, &minor) != 2)
                major = 3, minor = 0;
            fclose(file);
        }
        uint32_t tableLength = (uint32_t)length;
        buffer[0] = 0;
        buffer[1] = (uint8_t)major;
        buffer[2] = (uint8_t)minor;
        buffer[3] = 0;
        memcpy(buffer + 4, &tableLength, 4);
        memcpy(buffer + 8, table, length);
    }
    return needed;
}

void *CreateFileW(const uint16_t *name, uint32_t desiredAccess, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template)
{
    static const char device[] = "\\\\.\\SMIIF";
    size_t i = 0;
    while (device[i] && name[i] == (uint16_t)device[i])
        i++;
    if (device[i] == 0 && name[i] == 0) {
        if (access(path("smi_denied"), F_OK) == 0) {
            errno = ERROR_ACCESS_DENIED;
            return (void *)-1;
        }
        if (access(path("smi"), F_OK) == 0)
            return SMI_HANDLE;
    }
    errno = ERROR_FILE_NOT_FOUND;
    return (void *)-1;
}

void *CreateFile(const uint16_t *name, uint32_t desiredAccess, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template)
{
    return CreateFileW(name, desiredAccess, share, security, disposition, flags, template);
}

int CloseHandle(void *handle)
{
    return 1;
}

int DeviceIoControl(void *device, uint32_t code, uint8_t *in, uint32_t inSize, uint8_t *out, uint32_t outSize, uint32_t *returned, void *overlapped)
{
    uint8_t cmos[256] = { 0 };
    long length = -1;
    if (device != SMI_HANDLE) {
        errno = ERROR_GEN_FAILURE;
        return 0;
    }
    switch ((code >> 2) & 0xFFF) {
    case 0x03: /* read one CMOS byte */
        if (read_file("cmos", cmos, sizeof cmos) >= 0) {
            out[0] = cmos[in[0]];
            length = 1;
        }
        break;
    case 0x04: { /* write one CMOS byte: address, then value */
        read_file("cmos", cmos, sizeof cmos);
        cmos[in[0]] = in[1];
        FILE *file = fopen(path("cmos"), "wb");
        if (file) {
            fwrite(cmos, 1, sizeof cmos, file);
            fclose(file);
            length = 0;
        }
        break;
    }
    case 0x10:
        length = read_file("bios_information", out, outSize);
        break;
    case 0x20:
        length = read_file("svp_information", out, outSize);
        break;
    case 0x23: { /* the capsule hash: FNV-1a over what the flash tool was given */
        static uint8_t data[65536];
        long size = read_file("tools.log", data, sizeof data);
        if (size >= 0 && outSize >= 4) {
            uint32_t hash = 2166136261u;
            for (long i = 0; i < size; i++)
                hash = (hash ^ data[i]) * 16777619u;
            memcpy(out, &hash, 4);
            length = 4;
        }
        break;
    }
    }
    if (length < 0) {
        errno = ERROR_GEN_FAILURE;
        return 0;
    }
    if (returned)
        *returned = (uint32_t)length;
    return 1;
}

typedef struct {
    uint8_t ACLineStatus, BatteryFlag, BatteryLifePercent, SystemStatusFlag;
    int32_t BatteryLifeTime, BatteryFullLifeTime;
} SYSTEM_POWER_STATUS;

int GetSystemPowerStatus(SYSTEM_POWER_STATUS *status)
{
    int ac, flag, percent;
    FILE *file = fopen(path("power"), "r");
    int read = file ? fscanf(file, "%d %d %d", &ac, &flag, &percent) : 0;
    if (file)
        fclose(file);
    if (read != 3) {
        errno = ERROR_GEN_FAILURE;
        return 0;
    }
    memset(status, 0, sizeof *status);
    status->ACLineStatus = (uint8_t)ac;
    status->BatteryFlag = (uint8_t)flag;
    status->BatteryLifePercent = (uint8_t)percent;
    return 1;
}

uint32_t SetThreadExecutionState(uint32_t flags)
{
    static uint32_t state = 0x80000000u;
    uint32_t previous = state;
    state = flags;
    record("SetThreadExecutionState %#x", flags);
    return previous;
}

void *GetCurrentProcess(void)
{
    return (void *)-1;
}

int OpenProcessToken(void *process, uint32_t access, void **token)
{
    *token = (void *)0x70;
    record("OpenProcessToken %#x", access);
    return 1;
}

int LookupPrivilegeValueW(const uint16_t *system, const uint16_t *name, int64_t *luid)
{
    *luid = 19; /* the shutdown privilege */
    return 1;
}

int LookupPrivilegeValue(const uint16_t *system, const uint16_t *name, int64_t *luid)
{
    return LookupPrivilegeValueW(system, name, luid);
}

int AdjustTokenPrivileges(void *token, int disableAll, int32_t *state, uint32_t length, void *previous, void *returned)
{
    record("AdjustTokenPrivileges %d %d", state[1], state[3]);
    return 1;
}

int ExitWindowsEx(uint32_t flags, uint32_t reason)
{
    record("ExitWindowsEx %u %u", flags, reason);
    return 1;
}

uint32_t NtShutdownSystem(int action)
{
    record("NtShutdownSystem %d", action);
    return 0;
}
