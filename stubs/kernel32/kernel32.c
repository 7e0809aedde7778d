/*
 * Stand-in for the one Windows call the licence code makes (DorlaNex/Certificate.cs,
 * SetOperatingMode): kernel32.dll's GetVolumeInformation. Mono reaches it through the dllmap in
 * FMBooksOnline.dll.config. CharSet.Auto strings are UTF-8 under Mono on Linux. The volume serial
 * number is this machine's root file system id (statvfs("/").f_fsid, its two halves xored into
 * 32 bits), so the machine id the licence code builds from it is stable on one machine and
 * differs between machines.
 */
#include <stdint.h>
#include <string.h>
#include <sys/statvfs.h>

#define EXPORT __attribute__((visibility("default")))

static void put(char *buffer, uint32_t size, const char *s)
{
    if (!buffer || size == 0) return;
    strncpy(buffer, s, size - 1);
    buffer[size - 1] = 0;
}

/* BOOL GetVolumeInformation(root, volumeName, volumeNameSize, &serial, &maxComponentLength,
 *                           &fileSystemFlags, fileSystemName, fileSystemNameSize) */
EXPORT int32_t GetVolumeInformation(const char *rootPath, char *volumeName, uint32_t volumeNameSize,
                                    uint32_t *serialNumber, uint32_t *maxComponentLength,
                                    uint32_t *fileSystemFlags, char *fileSystemName, uint32_t fileSystemNameSize)
{
    (void)rootPath;
    struct statvfs st;
    memset(&st, 0, sizeof st);
    statvfs("/", &st);
    uint64_t fsid = (uint64_t)st.f_fsid;
    if (serialNumber) *serialNumber = (uint32_t)(fsid ^ (fsid >> 32));
    if (maxComponentLength) *maxComponentLength = (uint32_t)st.f_namemax;
    if (fileSystemFlags) *fileSystemFlags = 0;
    put(volumeName, volumeNameSize, "");
    put(fileSystemName, fileSystemNameSize, "");
    return 1;
}
