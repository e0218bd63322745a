/*
 * Stand-in for the one kernel32.dll call the engine makes, GetFileInformationByHandle, written
 * from its caller (003 Utilities/WinAPIFileIdentification.cs) for Linux under Mono, where there
 * is no kernel32. Mono maps "kernel32.dll" to this library with a dllmap.
 *
 * Under Mono a FileStream's SafeFileHandle.DangerousGetHandle() is the POSIX file descriptor, so
 * the handle is fstat()ed and the result laid out as Windows' BY_HANDLE_FILE_INFORMATION:
 * the inode number as the file index, st_dev as the volume serial number, the size, the link
 * count, and the times as FILETIMEs (100 ns ticks since 1601-01-01 UTC). Creation time is the
 * birth time where the file system records one, else the earlier of the change and modification
 * times. Returns 1 on success; 0 on failure, with errno set (what Marshal.GetLastWin32Error reads
 * under Mono when the import says SetLastError = true) and the structure zeroed.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o libkernel32stub.so kernel32.c
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>

#define FILE_ATTRIBUTE_READONLY  0x00000001u
#define FILE_ATTRIBUTE_DIRECTORY 0x00000010u
#define FILE_ATTRIBUTE_NORMAL    0x00000080u

/* 100 ns ticks between 1601-01-01 and 1970-01-01. */
#define EPOCH_DIFFERENCE 116444736000000000ULL

typedef struct {
	uint32_t dwLowDateTime;
	uint32_t dwHighDateTime;
} FILETIME;

typedef struct {
	uint32_t dwFileAttributes;
	FILETIME ftCreationTime;
	FILETIME ftLastAccessTime;
	FILETIME ftLastWriteTime;
	uint32_t dwVolumeSerialNumber;
	uint32_t nFileSizeHigh;
	uint32_t nFileSizeLow;
	uint32_t nNumberOfLinks;
	uint32_t nFileIndexHigh;
	uint32_t nFileIndexLow;
} BY_HANDLE_FILE_INFORMATION;

_Static_assert(sizeof(BY_HANDLE_FILE_INFORMATION) == 52, "layout of BY_HANDLE_FILE_INFORMATION");

static FILETIME to_filetime(int64_t seconds, int64_t nanoseconds)
{
	FILETIME ft;
	int64_t ticks = seconds * 10000000LL + nanoseconds / 100 + (int64_t)EPOCH_DIFFERENCE;
	if (ticks < 0)
		ticks = 0;
	ft.dwLowDateTime = (uint32_t)((uint64_t)ticks & 0xFFFFFFFFu);
	ft.dwHighDateTime = (uint32_t)((uint64_t)ticks >> 32);
	return ft;
}

__attribute__((visibility("default")))
int GetFileInformationByHandle(intptr_t hFile, BY_HANDLE_FILE_INFORMATION *info)
{
	struct stat st;
	int64_t birth_s = -1, birth_ns = 0;

	if (info == NULL) {
		errno = EINVAL;
		return 0;
	}
	memset(info, 0, sizeof *info);
	if (hFile < 0 || hFile > INT_MAX) { /* INVALID_HANDLE_VALUE is -1 */
		errno = EBADF;
		return 0;
	}
	if (fstat((int)hFile, &st) != 0)
		return 0;

#if defined(STATX_BTIME)
	{
		struct statx sx;
		if (statx((int)hFile, "", AT_EMPTY_PATH, STATX_BTIME, &sx) == 0 && (sx.stx_mask & STATX_BTIME)) {
			birth_s = sx.stx_btime.tv_sec;
			birth_ns = sx.stx_btime.tv_nsec;
		}
	}
#endif
	if (birth_s < 0) {
		int ctime_first = st.st_ctim.tv_sec < st.st_mtim.tv_sec
			|| (st.st_ctim.tv_sec == st.st_mtim.tv_sec && st.st_ctim.tv_nsec < st.st_mtim.tv_nsec);
		birth_s = ctime_first ? st.st_ctim.tv_sec : st.st_mtim.tv_sec;
		birth_ns = ctime_first ? st.st_ctim.tv_nsec : st.st_mtim.tv_nsec;
	}

	if (S_ISDIR(st.st_mode))
		info->dwFileAttributes |= FILE_ATTRIBUTE_DIRECTORY;
	if ((st.st_mode & (S_IWUSR | S_IWGRP | S_IWOTH)) == 0)
		info->dwFileAttributes |= FILE_ATTRIBUTE_READONLY;
	if (info->dwFileAttributes == 0)
		info->dwFileAttributes = FILE_ATTRIBUTE_NORMAL;

	info->ftCreationTime = to_filetime(birth_s, birth_ns);
	info->ftLastAccessTime = to_filetime(st.st_atim.tv_sec, st.st_atim.tv_nsec);
	info->ftLastWriteTime = to_filetime(st.st_mtim.tv_sec, st.st_mtim.tv_nsec);

	{
		uint64_t dev = (uint64_t)st.st_dev;
		uint64_t size = (uint64_t)st.st_size;
		uint64_t ino = (uint64_t)st.st_ino;
		info->dwVolumeSerialNumber = (uint32_t)(dev ^ (dev >> 32));
		info->nFileSizeHigh = (uint32_t)(size >> 32);
		info->nFileSizeLow = (uint32_t)(size & 0xFFFFFFFFu);
		info->nNumberOfLinks = st.st_nlink > UINT32_MAX ? UINT32_MAX : (uint32_t)st.st_nlink;
		info->nFileIndexHigh = (uint32_t)(ino >> 32);
		info->nFileIndexLow = (uint32_t)(ino & 0xFFFFFFFFu);
	}
	return 1;
}
