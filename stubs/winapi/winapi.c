/*
 * A stand-in for the Windows DLLs that Telsano calls, for Mono on Linux (mapped in by
 * src/Telsano/Telsano.dll.config):
 *   kernel32.dll  GetPrivateProfileStringA, WritePrivateProfileStringA (Windows INI files)
 *   user32.dll    GetActiveWindow, SendMessageA, SendMessageW, SetWindowTextA (Mono's windows are
 *                 not Win32 windows: there is no active window and no header control)
 *   shell32.dll   SHGetSpecialFolderLocation, SHBrowseForFolder, SHGetPathFromIDList, SHGetMalloc
 *                 (the folder browser, without a window: it takes the folder the caller selects)
 *   wininet.dll   InternetDial
 *   rasapi32.dll  RasEnumEntriesA, RasEnumConnectionsA, RasGetConnectionStatistics, RasHangUpA
 *                 (the dial-up device: the entries are the files of pppd's peers folder,
 *                 /etc/ppp/peers, or of the folder that WINAPI_PHONEBOOK names; dialling an entry
 *                 connects it at once and no line is dialled)
 *
 * Only the functions that Telsano calls are here, with the argument types its DllImports
 * declare (an Int32 is an int here even where Windows has a WPARAM or a DWORD_PTR).
 * Strings are Mono's "ANSI" strings, that is UTF-8.
 */
#include <ctype.h>
#include <dirent.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

/* ---- kernel32.dll: INI files ---- */

/* The path with its backslashes taken as separators (the callers build paths with "\"). */
static char *unix_path(const char *path)
{
	char *p = strdup(path), *c;

	for (c = p; *c; c++)
		if (*c == '\\')
			*c = '/';
	return p;
}

/* The whole file, NUL-terminated; an empty buffer when the file is missing. */
static char *read_file(const char *path, size_t *len)
{
	FILE *f = fopen(path, "rb");
	char *buf = malloc(1);
	size_t n;

	*len = 0;
	if (f) {
		char chunk[4096];
		while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) {
			buf = realloc(buf, *len + n + 1);
			memcpy(buf + *len, chunk, n);
			*len += n;
		}
		fclose(f);
	}
	buf[*len] = '\0';
	return buf;
}

static int same_name(const char *a, size_t alen, const char *b)
{
	return alen == strlen(b) && strncasecmp(a, b, alen) == 0;
}

static void trim(const char *buf, size_t *start, size_t *end)
{
	while (*start < *end && isspace((unsigned char)buf[*start]))
		(*start)++;
	while (*end > *start && isspace((unsigned char)buf[*end - 1]))
		(*end)--;
}

struct ini_pos {
	long sec_end;		/* after the section's last non-blank line; -1 when no section */
	long line_start;	/* the key's line; -1 when no key */
	size_t val_start;	/* the key's value */
	size_t val_end;
};

/* Finds the section and the key in it, both matched without regard to case. */
static void ini_find(const char *buf, size_t len, const char *section, const char *key, struct ini_pos *p)
{
	size_t s, e, next, a, b;
	int in_sec = 0;

	p->sec_end = p->line_start = -1;
	for (s = 0; s < len; s = next) {
		for (e = s; e < len && buf[e] != '\n'; e++)
			;
		next = e < len ? e + 1 : e;
		if (e > s && buf[e - 1] == '\r')
			e--;
		a = s;
		b = e;
		trim(buf, &a, &b);
		if (a < b && buf[a] == '[') {
			if (in_sec)
				return;
			for (b = a + 1; b < e && buf[b] != ']'; b++)
				;
			a++;
			trim(buf, &a, &b);
			in_sec = same_name(buf + a, b - a, section);
			if (in_sec)
				p->sec_end = next;
			continue;
		}
		if (!in_sec || a == b)
			continue;
		p->sec_end = next;
		for (b = a; b < e && buf[b] != '='; b++)
			;
		if (b == e)
			continue;
		p->val_start = b + 1;
		p->val_end = e;
		trim(buf, &a, &b);
		if (same_name(buf + a, b - a, key)) {
			p->line_start = s;
			trim(buf, &p->val_start, &p->val_end);
			return;
		}
	}
}

int GetPrivateProfileStringA(const char *lpAppName, const char *lpKeyName, const char *lpDefault, char *lpReturnedString, int nSize, const char *lpFileName)
{
	char *path = unix_path(lpFileName);
	size_t len, n;
	char *buf = read_file(path, &len);
	const char *value;
	struct ini_pos p;

	ini_find(buf, len, lpAppName, lpKeyName, &p);
	if (p.line_start >= 0) {
		value = buf + p.val_start;
		n = p.val_end - p.val_start;
	} else {
		value = lpDefault ? lpDefault : "";
		n = strlen(value);
	}
	if (nSize <= 0) {
		n = 0;
	} else {
		if (n > (size_t)nSize - 1)
			n = nSize - 1;
		memcpy(lpReturnedString, value, n);
		lpReturnedString[n] = '\0';
	}
	free(buf);
	free(path);
	return (int)n;
}

int WritePrivateProfileStringA(const char *lpAppName, const char *lpKeyName, const char *lpString, const char *lpFileName)
{
	char *path = unix_path(lpFileName);
	size_t len, head, tail;
	char *buf = read_file(path, &len);
	struct ini_pos p;
	FILE *f;
	int ok = 0;

	ini_find(buf, len, lpAppName, lpKeyName, &p);
	f = fopen(path, "wb");
	if (f) {
		if (p.line_start >= 0) {
			/* the key's value is replaced */
			head = p.val_start;
			tail = p.val_end;
		} else if (p.sec_end >= 0) {
			/* a new key at the end of the section */
			head = tail = p.sec_end;
		} else {
			/* a new section at the end of the file, after a blank line */
			head = tail = len;
		}
		fwrite(buf, 1, head, f);
		if (p.line_start >= 0) {
			fputs(lpString, f);
		} else {
			if (head > 0 && buf[head - 1] != '\n')
				fputs("\r\n", f);
			if (p.sec_end < 0)
				fprintf(f, "%s[%s]\r\n", len > 0 ? "\r\n" : "", lpAppName);
			fprintf(f, "%s=%s\r\n", lpKeyName, lpString);
		}
		fwrite(buf + tail, 1, len - tail, f);
		ok = fclose(f) == 0;
	}
	free(buf);
	free(path);
	return ok;
}

/* ---- user32.dll and shell32.dll: the folder browser ---- */

#define MAX_PATH		260
#define BFFM_INITIALIZED	1
#define BFFM_SETSELECTIONA	(0x400 + 102)
#define CSIDL_DESKTOP		0

/* The browser's "window": the folder selected in it. */
static struct {
	char selection[MAX_PATH];
} browser;

typedef int (*BFFCALLBACK)(void *hwnd, unsigned int uMsg, intptr_t lParam, intptr_t lpData);

typedef struct {
	void *hwndOwner;
	char *pidlRoot;		/* an item list here is a folder's path */
	char *pszDisplayName;
	const char *lpszTitle;
	unsigned int ulFlags;
	BFFCALLBACK lpfn;
	intptr_t lParam;
	int iImage;
} BROWSEINFOA;

void *GetActiveWindow(void)
{
	return NULL;
}

intptr_t SendMessageA(void *hWnd, int Msg, int wParam, const char *lParam)
{
	/* wParam TRUE: lParam is a path */
	if (hWnd == &browser && Msg == BFFM_SETSELECTIONA && wParam)
		snprintf(browser.selection, sizeof browser.selection, "%s", lParam);
	return 0;
}

intptr_t SendMessageW(void *hWnd, int Msg, int wParam, void *lParam)
{
	return 0;
}

int SetWindowTextA(void *hWnd, const char *lpString)
{
	return hWnd == &browser;
}

static int is_dir(const char *path)
{
	struct stat st;

	return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* The desktop: $HOME/Desktop, or $HOME where that folder is missing. */
int SHGetSpecialFolderLocation(void *hwndOwner, int nFolder, char **ppidl)
{
	char path[MAX_PATH];

	*ppidl = NULL;
	if (nFolder != CSIDL_DESKTOP)
		return (int)0x80070057;	/* E_INVALIDARG */
	snprintf(path, sizeof path, "%s/Desktop", getenv("HOME"));
	*ppidl = strdup(is_dir(path) ? path : getenv("HOME"));
	return 0;
}

/* No window shows: the callback gets BFFM_INITIALIZED, and the folder it selects is chosen, else
 * the root. */
char *SHBrowseForFolder(BROWSEINFOA *lpbi)
{
	char *path, name[MAX_PATH];

	browser.selection[0] = '\0';
	if (lpbi->lpfn)
		lpbi->lpfn(&browser, BFFM_INITIALIZED, 0, lpbi->lParam);
	path = is_dir(browser.selection) ? browser.selection : lpbi->pidlRoot;
	if (lpbi->pszDisplayName) {
		snprintf(name, sizeof name, "%s", path);
		snprintf(lpbi->pszDisplayName, MAX_PATH, "%s", basename(name));
	}
	return strdup(path);
}

int SHGetPathFromIDList(const char *pidl, char *pszPath)
{
	if (!pidl)
		return 0;
	snprintf(pszPath, MAX_PATH, "%s", pidl);
	return 1;
}

/* The shell's allocator, the one that frees the item lists above. */
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct IMalloc IMalloc;
struct IMallocVtbl {
	int32_t (*QueryInterface)(IMalloc *This, const GUID *riid, void **ppv);
	uint32_t (*AddRef)(IMalloc *This);
	uint32_t (*Release)(IMalloc *This);
	void *(*Alloc)(IMalloc *This, size_t cb);
	void *(*Realloc)(IMalloc *This, void *pv, size_t cb);
	void (*Free)(IMalloc *This, void *pv);
	size_t (*GetSize)(IMalloc *This, void *pv);
	int (*DidAlloc)(IMalloc *This, void *pv);
	void (*HeapMinimize)(IMalloc *This);
};
struct IMalloc {
	const struct IMallocVtbl *lpVtbl;
};

static const GUID IID_IUnknown = { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IMalloc = { 0x00000002, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

static int32_t malloc_QueryInterface(IMalloc *This, const GUID *riid, void **ppv)
{
	if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) && memcmp(riid, &IID_IMalloc, sizeof(GUID))) {
		*ppv = NULL;
		return (int32_t)0x80004002;	/* E_NOINTERFACE */
	}
	*ppv = This;
	return 0;
}

/* one allocator for the process: it is never released */
static uint32_t malloc_AddRef(IMalloc *This) { return 2; }
static uint32_t malloc_Release(IMalloc *This) { return 1; }
static void *malloc_Alloc(IMalloc *This, size_t cb) { return malloc(cb); }
static void *malloc_Realloc(IMalloc *This, void *pv, size_t cb) { return realloc(pv, cb); }
static void malloc_Free(IMalloc *This, void *pv) { free(pv); }
static size_t malloc_GetSize(IMalloc *This, void *pv) { return (size_t)-1; }
static int malloc_DidAlloc(IMalloc *This, void *pv) { return -1; }
static void malloc_HeapMinimize(IMalloc *This) { }

static const struct IMallocVtbl shell_malloc_vtbl = {
	malloc_QueryInterface, malloc_AddRef, malloc_Release, malloc_Alloc, malloc_Realloc,
	malloc_Free, malloc_GetSize, malloc_DidAlloc, malloc_HeapMinimize
};
static IMalloc shell_malloc = { &shell_malloc_vtbl };

int SHGetMalloc(IMalloc **ppMalloc)
{
	*ppMalloc = &shell_malloc;
	return 0;
}

/* ---- wininet.dll and rasapi32.dll: dial-up ---- */

#define ERROR_INVALID_HANDLE			6
#define ERROR_BUFFER_TOO_SMALL			603
#define ERROR_CANNOT_FIND_PHONEBOOK_ENTRY	623
#define RAS_MaxEntryName			256

/* The connection, one at a time; its handle is its address. */
static struct {
	int connected;
	char entry[RAS_MaxEntryName + 1];
	struct timespec start;
} ras;

/* The Win9x layouts that AwDialup takes under Mono, with ANSI names. */
typedef struct {
	uint32_t dwSize;
	void *hrasconn;
	char szEntryName[RAS_MaxEntryName + 1];
	char szDeviceType[16 + 1];
	char szDeviceName[128 + 1];
} RASCONNA;

typedef struct {
	uint32_t dwSize, dwBytesXmited, dwBytesRcved, dwFramesXmited, dwFramesRcved, dwCrcErr,
		dwTimeoutErr, dwAlignmentErr, dwHardwareOverrunErr, dwFramingErr, dwBufferOverrunErr,
		dwCompressionRatioIn, dwCompressionRatioOut, dwBps, dwConnectDuration;
} RAS_STATS;

static int peer_file(const struct dirent *d)
{
	return d->d_name[0] != '.' && d->d_type != DT_DIR;
}

/* The phonebook's entries, in name order. */
static int phonebook(struct dirent ***list)
{
	const char *dir = getenv("WINAPI_PHONEBOOK");
	int n = scandir(dir ? dir : "/etc/ppp/peers", list, peer_file, alphasort);

	if (n < 0)
		*list = NULL;
	return n < 0 ? 0 : n;
}

static void free_list(struct dirent **list, int n)
{
	while (n > 0)
		free(list[--n]);
	free(list);
}

int InternetDial(void *hwndParent, const char *lpszConnectoid, int dwFlags, int *lpdwConnection, int dwReserved)
{
	struct dirent **list;
	int n = phonebook(&list), i, ret = ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;

	for (i = 0; i < n; i++) {
		if (strcasecmp(list[i]->d_name, lpszConnectoid) == 0) {
			snprintf(ras.entry, sizeof ras.entry, "%s", list[i]->d_name);
			clock_gettime(CLOCK_MONOTONIC, &ras.start);
			ras.connected = 1;
			*lpdwConnection = 1;
			ret = 0;
			break;
		}
	}
	free_list(list, n);
	return ret;
}

/* lprasentryname->dwSize is the size of one record: a DWORD, then the name. */
int RasEnumEntriesA(const char *reserved, const char *lpszPhonebook, char *lprasentryname, int *lpcb, int *lpcEntries)
{
	struct dirent **list;
	int n = phonebook(&list), size = *(uint32_t *)lprasentryname, i, ret = 0;

	*lpcEntries = n;
	if (*lpcb < n * size) {
		ret = ERROR_BUFFER_TOO_SMALL;
	} else {
		for (i = 0; i < n; i++)
			snprintf(lprasentryname + i * size + sizeof(uint32_t), size - sizeof(uint32_t), "%s", list[i]->d_name);
	}
	*lpcb = n * size;
	free_list(list, n);
	return ret;
}

/* The size is taken from the caller's dwSize, which AwDialup sets to the 32-bit size. */
int RasEnumConnectionsA(RASCONNA *lprasconn, int *lpcb, int *lpcConnections)
{
	int n = ras.connected, size = lprasconn->dwSize;

	*lpcConnections = n;
	if (*lpcb < n * size) {
		*lpcb = n * size;
		return ERROR_BUFFER_TOO_SMALL;
	}
	if (n) {
		lprasconn->hrasconn = &ras;
		snprintf(lprasconn->szEntryName, sizeof lprasconn->szEntryName, "%s", ras.entry);
	}
	*lpcb = n * size;
	return 0;
}

/* Only the time since the dial is counted: no bytes go over the line. */
int RasGetConnectionStatistics(void *hRasConn, RAS_STATS *lpStatistics)
{
	struct timespec now;

	if (!ras.connected || hRasConn != &ras)
		return ERROR_INVALID_HANDLE;
	clock_gettime(CLOCK_MONOTONIC, &now);
	memset((char *)lpStatistics + sizeof(uint32_t), 0, sizeof(RAS_STATS) - sizeof(uint32_t));
	lpStatistics->dwConnectDuration = (now.tv_sec - ras.start.tv_sec) * 1000 + (now.tv_nsec - ras.start.tv_nsec) / 1000000;
	return 0;
}

int RasHangUpA(void *hrasconn)
{
	if (!ras.connected || hrasconn != &ras)
		return ERROR_INVALID_HANDLE;
	ras.connected = 0;
	return 0;
}
