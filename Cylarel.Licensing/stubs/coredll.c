/*
 * Stand-in for the Windows CE system library coredll.dll, which is not here.
 * Built by the library's build into libcoredll.so, the name Mono loads for "coredll.dll".
 * It exports only what the licensing library calls: GetSystemInfo, with this machine's
 * processor count, and KernelIoControl, answering IOCTL_HAL_GET_DEVICEID with an id read
 * from this machine's /etc/machine-id. Other control codes fail.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

typedef uint32_t DWORD;
typedef uint16_t WORD;
typedef int BOOL;

#define IOCTL_HAL_GET_DEVICEID 0x01010054

typedef struct _SYSTEM_INFO {
	union {
		DWORD dwOemId;
		struct {
			WORD wProcessorArchitecture;
			WORD wReserved;
		};
	};
	DWORD dwPageSize;
	void *lpMinimumApplicationAddress;
	void *lpMaximumApplicationAddress;
	DWORD dwActiveProcessorMask;
	DWORD dwNumberOfProcessors;
	DWORD dwProcessorType;
	DWORD dwAllocationGranularity;
	WORD wProcessorLevel;
	WORD wProcessorRevision;
} SYSTEM_INFO;

typedef struct _DEVICE_ID {
	DWORD dwSize;
	DWORD dwPresetIDOffset;
	DWORD dwPresetIDBytes;
	DWORD dwPlatformIDOffset;
	DWORD dwPlatformIDBytes;
} DEVICE_ID;

void GetSystemInfo(SYSTEM_INFO *lpSystemInfo)
{
	long nProcessors = sysconf(_SC_NPROCESSORS_ONLN);
	memset(lpSystemInfo, 0, sizeof(SYSTEM_INFO));
	lpSystemInfo->wProcessorArchitecture = 0xFFFF; /* PROCESSOR_ARCHITECTURE_UNKNOWN */
	lpSystemInfo->dwPageSize = (DWORD)sysconf(_SC_PAGESIZE);
	lpSystemInfo->dwAllocationGranularity = lpSystemInfo->dwPageSize;
	lpSystemInfo->dwNumberOfProcessors = (DWORD)(nProcessors > 0 ? nProcessors : 1);
	lpSystemInfo->dwActiveProcessorMask = (DWORD)((1ULL << lpSystemInfo->dwNumberOfProcessors) - 1);
}

/* Reads the 16 bytes of the machine id, written as 32 hex digits. */
static int ReadMachineID(unsigned char *abID)
{
	unsigned int uByte;
	int ii;
	FILE *fID = fopen("/etc/machine-id", "r");
	if (fID == NULL)
	{
		return 0;
	}
	for (ii = 0; ii < 16 && fscanf(fID, "%2x", &uByte) == 1; ii++)
	{
		abID[ii] = (unsigned char)uByte;
	}
	fclose(fID);
	return ii == 16;
}

BOOL KernelIoControl(DWORD dwIoControlCode, void *lpInBuf, DWORD nInBufSize,
	void *lpOutBuf, DWORD nOutBufSize, DWORD *lpBytesReturned)
{
	unsigned char abID[16];
	DEVICE_ID *pDeviceID = (DEVICE_ID *)lpOutBuf;
	DWORD dwNeeded = sizeof(DEVICE_ID) + sizeof(abID);
	(void)lpInBuf;
	(void)nInBufSize;
	if (dwIoControlCode != IOCTL_HAL_GET_DEVICEID || pDeviceID == NULL || nOutBufSize < sizeof(DWORD)
		|| !ReadMachineID(abID))
	{
		return 0;
	}
	if (nOutBufSize < dwNeeded)
	{
		/* As on the device: the size needed is returned in dwSize and the call fails. */
		pDeviceID->dwSize = dwNeeded;
		return 0;
	}
	/* The first half of the id is the preset id, the second half the platform id. */
	pDeviceID->dwSize = dwNeeded;
	pDeviceID->dwPresetIDOffset = sizeof(DEVICE_ID);
	pDeviceID->dwPresetIDBytes = 8;
	pDeviceID->dwPlatformIDOffset = sizeof(DEVICE_ID) + 8;
	pDeviceID->dwPlatformIDBytes = 8;
	memcpy((unsigned char *)lpOutBuf + sizeof(DEVICE_ID), abID, sizeof(abID));
	if (lpBytesReturned != NULL)
	{
		*lpBytesReturned = dwNeeded;
	}
	return 1;
}
