/*
 * A stand-in for the Windows DLLs that Telsano calls, for Mono on Linux (mapped in by
 * src/Telsano/Telsano.dll.config):
 *   kernel32.dll  GetPrivateProfileStringA, WritePrivateProfileStringA (Windows INI files)
 *
 * Only the functions that Telsano calls are here, with the argument types its DllImports
 * declare (an Int32 is an int here even where Windows has a WPARAM or a DWORD_PTR).
 * Strings are Mono's "ANSI" strings, that is UTF-8.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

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
