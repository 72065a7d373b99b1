/*
 * Stand-in for Windows' kernel32.dll on Linux (Mono maps kernel32.dll here through
 * ZallaDor.eSojka.Common.dll.config). It holds only GetVolumeInformation, the one call
 * of the library (HWKlíč): the volume serial number is the statvfs f_fsid of the file
 * system that holds the given path.
 */
#include <stdint.h>
#include <string.h>
#include <sys/statvfs.h>

/* Returns 0 on failure and non-zero on success, as the Windows call does. */
int64_t GetVolumeInformation(const char *pathName,
	char *volumeNameBuffer, uint32_t volumeNameSize,
	uint32_t *volumeSerialNumber, uint32_t *maximumComponentLength,
	uint32_t *fileSystemFlags,
	char *fileSystemNameBuffer, uint32_t fileSystemNameSize)
{
	struct statvfs vfs;
	uint64_t fsid;

	if (pathName == NULL || statvfs(pathName, &vfs) != 0)
		return 0;
	fsid = (uint64_t)vfs.f_fsid;
	if (volumeSerialNumber)
		*volumeSerialNumber = (uint32_t)(fsid ^ (fsid >> 32));
	if (maximumComponentLength)
		*maximumComponentLength = (uint32_t)vfs.f_namemax;
	if (fileSystemFlags)
		*fileSystemFlags = 0;
	if (volumeNameBuffer && volumeNameSize > 0)
		volumeNameBuffer[0] = '\0';
	if (fileSystemNameBuffer && fileSystemNameSize > 0)
		fileSystemNameBuffer[0] = '\0';
	return 1;
}
