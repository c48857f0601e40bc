/*
 * Stand-in for the Windows host's kernel32, advapi32 and Netapi32: exactly the calls that the chainer
 * library (Garletor.Tools.Chainer) makes, for Mono on Linux, which maps those DLLs here
 * (Garletor.Tools.Chainer.dll.config).
 *
 * - GetVersionEx: the running kernel's version (uname), a workstation, no service pack.
 * - NetGetJoinInformation: the workgroup named by GARLETOR_WORKGROUP, else the machine's domain name.
 * - The alternate registry view: a folder tree named by GARLETOR_ALTERNATE_REGISTRY, one folder a hive
 *   (HKEY_LOCAL_MACHINE, ...) or key, one file a value ("@" is the default value) holding its type
 *   (REG_SZ, REG_EXPAND_SZ, REG_MULTI_SZ one string a line, REG_DWORD decimal, REG_BINARY hex) on its
 *   first line and its data after it.
 * - Privileges: each maps to the Linux capability that grants the same right; a privilege is held when
 *   the capability is permitted to the process and enabled when it is effective.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/utsname.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define REG_NONE 0
#define REG_SZ 1
#define REG_EXPAND_SZ 2
#define REG_BINARY 3
#define REG_DWORD 4
#define REG_MULTI_SZ 7
#define REG_QWORD 11

typedef uint16_t wchar16;

/* ---- kernel32 ---- */

typedef struct
{
	int32_t size, major, minor, build, platform;
	char csd_version[128];
	int16_t service_pack_major, service_pack_minor, suite_mask;
	uint8_t product_type, reserved;
} OSVERSIONINFOEX;

int GetVersionEx(OSVERSIONINFOEX *info)
{
	struct utsname name;
	if (info->size != (int32_t)sizeof(OSVERSIONINFOEX) || uname(&name) != 0)
	{
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	memset((char *)info + sizeof(int32_t), 0, sizeof(OSVERSIONINFOEX) - sizeof(int32_t));
	sscanf(name.release, "%d.%d.%d", &info->major, &info->minor, &info->build);
	info->platform = 2; /* VER_PLATFORM_WIN32_NT */
	info->product_type = 1; /* VER_NT_WORKSTATION */
	return 1;
}

int IsWow64Process(void *process, int *wow64)
{
	struct utsname name;
	(void)process;
	if (uname(&name) != 0)
		return 0;
	*wow64 = sizeof(void *) == 4 && strcmp(name.machine, "x86_64") == 0;
	return 1;
}

void *GetCurrentProcess(void)
{
	return (void *)(intptr_t)-1;
}

int CloseHandle(void *handle)
{
	(void)handle;
	return 1;
}

/* ---- Netapi32 ---- */

int NetGetJoinInformation(const wchar16 *server, char **domain, int *status)
{
	char name[256] = "";
	const char *workgroup = getenv("GARLETOR_WORKGROUP");
	(void)server;
	if (workgroup != NULL)
		snprintf(name, sizeof name, "%s", workgroup);
	else if (getdomainname(name, sizeof name - 1) != 0 || strcmp(name, "(none)") == 0)
		name[0] = '\0';
	*domain = strdup(name);
	*status = name[0] ? 2 /* NetSetupWorkgroupName */ : 1 /* NetSetupUnjoined */;
	return 0;
}

int NetApiBufferFree(void *buffer)
{
	free(buffer);
	return 0;
}

/* ---- advapi32: privileges ---- */

static const struct
{
	const char *name;
	long luid;
	int capability; /* -1: every process holds it, enabled */
} privileges[] = {
	{"SeAssignPrimaryTokenPrivilege", 3, 7 /* CAP_SETUID */},
	{"SeIncreaseQuotaPrivilege", 5, 24 /* CAP_SYS_RESOURCE */},
	{"SeTcbPrivilege", 7, 21 /* CAP_SYS_ADMIN */},
	{"SeSecurityPrivilege", 8, 30 /* CAP_AUDIT_CONTROL */},
	{"SeTakeOwnershipPrivilege", 9, 3 /* CAP_FOWNER */},
	{"SeLoadDriverPrivilege", 10, 16 /* CAP_SYS_MODULE */},
	{"SeSystemtimePrivilege", 12, 25 /* CAP_SYS_TIME */},
	{"SeBackupPrivilege", 17, 2 /* CAP_DAC_READ_SEARCH */},
	{"SeRestorePrivilege", 18, 1 /* CAP_DAC_OVERRIDE */},
	{"SeShutdownPrivilege", 19, 22 /* CAP_SYS_BOOT */},
	{"SeDebugPrivilege", 20, 19 /* CAP_SYS_PTRACE */},
	{"SeAuditPrivilege", 21, 29 /* CAP_AUDIT_WRITE */},
	{"SeSystemEnvironmentPrivilege", 22, 21 /* CAP_SYS_ADMIN */},
	{"SeChangeNotifyPrivilege", 23, -1},
	{"SeManageVolumePrivilege", 28, 21 /* CAP_SYS_ADMIN */},
	{"SeImpersonatePrivilege", 29, 7 /* CAP_SETUID */},
	{"SeCreateGlobalPrivilege", 30, 15 /* CAP_IPC_OWNER */},
};
#define PRIVILEGE_COUNT (sizeof privileges / sizeof privileges[0])

/* Converts UTF-16 to UTF-8 (code points of the Basic Multilingual Plane). */
static void to_utf8(const wchar16 *text, char *out, size_t size)
{
	size_t used = 0;
	for (; text != NULL && *text && used + 4 < size; text++)
	{
		unsigned c = *text;
		if (c < 0x80)
			out[used++] = (char)c;
		else if (c < 0x800)
		{
			out[used++] = (char)(0xC0 | c >> 6);
			out[used++] = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			out[used++] = (char)(0xE0 | c >> 12);
			out[used++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[used++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[used] = '\0';
}

/* Converts UTF-8 to UTF-16 with its terminator; returns the units written, or needed when out is NULL. */
static size_t to_utf16(const char *text, wchar16 *out)
{
	size_t used = 0;
	const unsigned char *p = (const unsigned char *)text;
	while (*p)
	{
		unsigned c = *p++;
		if (c >= 0xE0 && p[0] && p[1])
		{
			c = (c & 0x0F) << 12 | (p[0] & 0x3F) << 6 | (p[1] & 0x3F);
			p += 2;
		}
		else if (c >= 0xC0 && p[0])
			c = (c & 0x1F) << 6 | (*p++ & 0x3F);
		if (out)
			out[used] = (wchar16)c;
		used++;
	}
	if (out)
		out[used] = 0;
	return used + 1;
}

int LookupPrivilegeValue(const wchar16 *system, const wchar16 *name, long *luid)
{
	char text[128];
	size_t i;
	(void)system;
	to_utf8(name, text, sizeof text);
	for (i = 0; i < PRIVILEGE_COUNT; i++)
		if (strcasecmp(privileges[i].name, text) == 0)
		{
			*luid = privileges[i].luid;
			return 1;
		}
	errno = ERROR_NO_SUCH_PRIVILEGE;
	return 0;
}

int OpenProcessToken(void *process, uint32_t access, void **token)
{
	(void)process;
	(void)access;
	*token = (void *)(intptr_t)getpid();
	return 1;
}

/* Reads the permitted or effective capability set of this process from /proc. */
static uint64_t capabilities(const char *set)
{
	char line[256];
	unsigned long long bits = 0;
	FILE *status = fopen("/proc/self/status", "r");
	while (status != NULL && fgets(line, sizeof line, status))
		if (strncmp(line, set, strlen(set)) == 0)
			sscanf(line + strlen(set), "%llx", &bits);
	if (status != NULL)
		fclose(status);
	return bits;
}

/* TokenPrivileges (class 3) only: a count, then one 12-byte LUID_AND_ATTRIBUTES a privilege held. */
int GetTokenInformation(void *token, int information_class, void *buffer, uint32_t length, uint32_t *needed)
{
	uint64_t permitted = capabilities("CapPrm:"), effective = capabilities("CapEff:");
	uint32_t count = 0, i;
	unsigned char *out = buffer;
	(void)token;
	if (information_class != 3)
	{
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	for (i = 0; i < PRIVILEGE_COUNT; i++)
		count += privileges[i].capability < 0 || (permitted >> privileges[i].capability & 1);
	*needed = 4 + count * 12;
	if (length < *needed)
	{
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	memcpy(out, &count, 4);
	out += 4;
	for (i = 0; i < PRIVILEGE_COUNT; i++)
	{
		int capability = privileges[i].capability;
		if (capability >= 0 && !(permitted >> capability & 1))
			continue;
		int64_t luid = privileges[i].luid;
		uint32_t attributes = (capability < 0 || (effective >> capability & 1)) ? 2 /* SE_PRIVILEGE_ENABLED */ : 0;
		memcpy(out, &luid, 8);
		memcpy(out + 8, &attributes, 4);
		out += 12;
	}
	return 1;
}

/* ---- advapi32: the alternate registry view ---- */

#define MAX_KEYS 256
static char *open_keys[MAX_KEYS];
static const char *hives[] = {"HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE",
	"HKEY_USERS", "HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG"};

/* The folder of an open or predefined key, or NULL. */
static const char *key_folder(uintptr_t key, char *buffer, size_t size)
{
	const char *root = getenv("GARLETOR_ALTERNATE_REGISTRY");
	if (key >= 0x80000000u && key <= 0x80000005u)
	{
		if (root == NULL)
			return NULL;
		snprintf(buffer, size, "%s/%s", root, hives[key - 0x80000000u]);
		return buffer;
	}
	return key >= 1 && key <= MAX_KEYS ? open_keys[key - 1] : NULL;
}

/* The sorted names of a folder's entries: sub-folders (keys) or files (values). */
static int list(const char *folder, int folders, char names[][256], int most)
{
	struct dirent *entry;
	int count = 0, i, j;
	DIR *dir = opendir(folder);
	while (dir != NULL && count < most && (entry = readdir(dir)) != NULL)
	{
		char path[4096];
		struct stat info;
		if (entry->d_name[0] == '.')
			continue;
		snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
		if (stat(path, &info) == 0 && (S_ISDIR(info.st_mode) ? 1 : 0) == folders)
			snprintf(names[count++], 256, "%s", entry->d_name);
	}
	if (dir != NULL)
		closedir(dir);
	for (i = 1; i < count; i++)
		for (j = i; j > 0 && strcasecmp(names[j - 1], names[j]) > 0; j--)
		{
			char swap[256];
			strcpy(swap, names[j]);
			strcpy(names[j], names[j - 1]);
			strcpy(names[j - 1], swap);
		}
	return count;
}

/* Finds an entry of the folder by name, ignoring case as the registry does. */
static int find(const char *folder, const char *name, int folders, char *path, size_t size)
{
	static char names[1024][256];
	int count = list(folder, folders, names, 1024), i;
	for (i = 0; i < count; i++)
		if (strcasecmp(names[i], name) == 0)
		{
			snprintf(path, size, "%s/%s", folder, names[i]);
			return 1;
		}
	return 0;
}

int RegOpenKeyEx(uintptr_t key, const wchar16 *name, uint32_t options, uint32_t sam, intptr_t *result)
{
	char base[4096], path[4096], part[256], text[4096];
	const char *folder = key_folder(key, base, sizeof base), *subkey = text;
	int slot;
	(void)options;
	(void)sam;
	if (folder == NULL)
		return ERROR_FILE_NOT_FOUND;
	to_utf8(name, text, sizeof text);
	snprintf(path, sizeof path, "%s", folder);
	while (*subkey)
	{
		size_t n = strcspn(subkey, "\\");
		snprintf(part, sizeof part, "%.*s", (int)n, subkey);
		subkey += n + (subkey[n] == '\\');
		if (n == 0)
			continue;
		snprintf(base, sizeof base, "%s", path);
		if (!find(base, part, 1, path, sizeof path))
			return ERROR_FILE_NOT_FOUND;
	}
	struct stat info;
	if (stat(path, &info) != 0 || !S_ISDIR(info.st_mode))
		return ERROR_FILE_NOT_FOUND;
	for (slot = 0; slot < MAX_KEYS && open_keys[slot] != NULL; slot++)
		;
	if (slot == MAX_KEYS)
		return ERROR_INVALID_HANDLE;
	open_keys[slot] = strdup(path);
	*result = slot + 1;
	return 0;
}

int RegCloseKey(intptr_t key)
{
	if (key < 1 || key > MAX_KEYS || open_keys[key - 1] == NULL)
		return ERROR_INVALID_HANDLE;
	free(open_keys[key - 1]);
	open_keys[key - 1] = NULL;
	return 0;
}

/* Writes name into a UTF-16 buffer of length units; ERROR_MORE_DATA when it does not fit. */
static int put_name(const char *name, wchar16 *buffer, uint32_t length)
{
	if (to_utf16(name, NULL) > length)
		return ERROR_MORE_DATA;
	to_utf16(name, buffer);
	return 0;
}

int RegEnumKey(intptr_t key, int index, wchar16 *name, int length)
{
	static char names[1024][256];
	char buffer[4096];
	const char *folder = key_folder((uintptr_t)key, buffer, sizeof buffer);
	if (folder == NULL)
		return ERROR_INVALID_HANDLE;
	if (index >= list(folder, 1, names, 1024))
		return ERROR_NO_MORE_ITEMS;
	return put_name(names[index], name, (uint32_t)length);
}

/* Reads a value file: its type, and its data as the registry holds it (UTF-16 strings). */
static unsigned char *read_value(const char *file, uint32_t *type, uint32_t *size)
{
	char kind[32] = "", *text = NULL, *line;
	size_t length = 0;
	unsigned char *data;
	FILE *in = fopen(file, "r");
	if (in == NULL)
		return NULL;
	if (fscanf(in, "%31s", kind) == 1 && fgetc(in) != EOF)
		length = getdelim(&text, &length, '\0', in) > 0 ? strlen(text) : 0;
	fclose(in);
	if (text == NULL)
		text = strdup("");
	while (length > 0 && text[length - 1] == '\n')
		text[--length] = '\0';
	*type = strcmp(kind, "REG_DWORD") == 0 ? REG_DWORD : strcmp(kind, "REG_BINARY") == 0 ? REG_BINARY
		: strcmp(kind, "REG_MULTI_SZ") == 0 ? REG_MULTI_SZ : strcmp(kind, "REG_EXPAND_SZ") == 0 ? REG_EXPAND_SZ
		: strcmp(kind, "REG_QWORD") == 0 ? REG_QWORD : strcmp(kind, "REG_NONE") == 0 ? REG_NONE : REG_SZ;
	if (*type == REG_DWORD)
	{
		uint32_t number = (uint32_t)strtoul(text, NULL, 0);
		data = malloc(4);
		memcpy(data, &number, 4);
		*size = 4;
	}
	else if (*type == REG_QWORD)
	{
		uint64_t number = strtoull(text, NULL, 0);
		data = malloc(8);
		memcpy(data, &number, 8);
		*size = 8;
	}
	else if (*type == REG_BINARY || *type == REG_NONE)
	{
		uint32_t i = 0;
		unsigned byte;
		data = malloc(length / 2 + 1);
		for (line = text; sscanf(line, " %2x", &byte) == 1; line += 2 + strspn(line, " \t\n"), i++)
			data[i] = (unsigned char)byte;
		*size = i;
	}
	else
	{
		/* One string a line; a multi-string ends with an empty string. */
		size_t units = to_utf16(text, NULL) + (*type == REG_MULTI_SZ), i;
		wchar16 *utf16 = calloc(units, sizeof(wchar16));
		to_utf16(text, utf16);
		if (*type == REG_MULTI_SZ)
			for (i = 0; i + 1 < units; i++)
				if (utf16[i] == '\n')
					utf16[i] = 0;
		data = (unsigned char *)utf16;
		*size = (uint32_t)(units * sizeof(wchar16));
	}
	free(text);
	return data;
}

/* Finds a value's file in a key's folder: "@" for the default (empty) name. */
static int value_file(intptr_t key, const wchar16 *name, char *path, size_t size)
{
	char buffer[4096], text[256];
	const char *folder = key_folder((uintptr_t)key, buffer, sizeof buffer);
	to_utf8(name, text, sizeof text);
	return folder != NULL && find(folder, text[0] ? text : "@", 0, path, size);
}

int RegQueryValueEx(intptr_t key, const wchar16 *name, void *reserved, uint32_t *type, void *data, uint32_t *size)
{
	char path[4096];
	uint32_t kind, needed;
	unsigned char *value;
	(void)reserved;
	if (!value_file(key, name, path, sizeof path) || (value = read_value(path, &kind, &needed)) == NULL)
		return ERROR_FILE_NOT_FOUND;
	if (type != NULL)
		*type = kind;
	int status = 0;
	if (data != NULL && (size == NULL || *size < needed))
		status = ERROR_MORE_DATA;
	else if (data != NULL)
		memcpy(data, value, needed);
	if (size != NULL)
		*size = needed;
	free(value);
	return status;
}

int RegEnumValue(intptr_t key, int index, wchar16 *name, uint32_t *length, void *reserved, uint32_t *type, void *data, uint32_t *size)
{
	static char names[1024][256];
	char buffer[4096], path[4096];
	const char *folder = key_folder((uintptr_t)key, buffer, sizeof buffer);
	uint32_t needed;
	unsigned char *value;
	(void)reserved;
	(void)data;
	(void)size;
	if (folder == NULL)
		return ERROR_INVALID_HANDLE;
	if (index >= list(folder, 0, names, 1024))
		return ERROR_NO_MORE_ITEMS;
	snprintf(path, sizeof path, "%s/%s", folder, names[index]);
	if (type != NULL && (value = read_value(path, type, &needed)) != NULL)
		free(value);
	const char *shown = strcmp(names[index], "@") == 0 ? "" : names[index];
	int status = put_name(shown, name, *length);
	*length = (uint32_t)to_utf16(shown, NULL) - 1;
	return status;
}
