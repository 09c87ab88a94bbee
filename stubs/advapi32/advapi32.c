/*
 * Stand-in for the parts of Windows' advapi32.dll that the tool calls, built as libadvapi32.so,
 * which Mono loads for [DllImport("advapi32.dll")].
 *
 * LSA private data (secrets): each secret is a file, named after its key, in the folder that the
 * setting LSA_SECRETS_DIR names (default /var/lib/lsa-secrets). Keys and secrets are
 * LSA_UNICODE_STRINGs: UTF-16 text, lengths in bytes.
 *
 * LogonUser is a sign-in stand-in: it accepts only the "user password" pairs of the accounts file
 * that the setting LOGON_ACCOUNTS names, for this machine's domain (its host name, as Mono's
 * Environment.UserDomainName gives it, case-insensitive), and refuses all else.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct {
	uint16_t Length;
	uint16_t MaximumLength;
	uint16_t *Buffer;
} LSA_UNICODE_STRING;

#define STATUS_SUCCESS               0x00000000u
#define STATUS_INVALID_PARAMETER     0xC000000Du
#define STATUS_ACCESS_DENIED         0xC0000022u
#define STATUS_OBJECT_NAME_NOT_FOUND 0xC0000034u

static const char *secrets_dir(void)
{
	const char *dir = getenv("LSA_SECRETS_DIR");
	return dir && *dir ? dir : "/var/lib/lsa-secrets";
}

/* The file of a key: ASCII characters stand as they are, all others and '/' as %xxxx. */
static void secret_path(const LSA_UNICODE_STRING *key, char *path, size_t size)
{
	size_t n = snprintf(path, size, "%s/", secrets_dir());
	for (size_t i = 0; i < key->Length / 2u && n + 6 < size; i++) {
		unsigned c = key->Buffer[i];
		if (c > ' ' && c < 0x7F && c != '/' && c != '%')
			path[n++] = (char)c;
		else
			n += snprintf(path + n, size - n, "%%%04x", c);
	}
	path[n] = 0;
}

uint32_t LsaOpenPolicy(void *system_name, void *object_attributes, int access, void **policy)
{
	(void)system_name; (void)object_attributes; (void)access;
	mkdir(secrets_dir(), 0700);
	*policy = malloc(1);
	return *policy ? STATUS_SUCCESS : STATUS_ACCESS_DENIED;
}

uint32_t LsaStorePrivateData(void *policy, const LSA_UNICODE_STRING *key, const LSA_UNICODE_STRING *data)
{
	char path[4096];
	FILE *f;
	if (!policy || !key || !key->Buffer || !data || !data->Buffer)
		return STATUS_INVALID_PARAMETER;
	secret_path(key, path, sizeof path);
	umask(077);
	if (!(f = fopen(path, "wb")))
		return STATUS_ACCESS_DENIED;
	fwrite(data->Buffer, 1, data->Length, f);
	return fclose(f) == 0 ? STATUS_SUCCESS : STATUS_ACCESS_DENIED;
}

/* The secret comes back in one block, the string followed by its text and a terminating null. */
uint32_t LsaRetrievePrivateData(void *policy, const LSA_UNICODE_STRING *key, LSA_UNICODE_STRING **data)
{
	char path[4096];
	FILE *f;
	long size;
	LSA_UNICODE_STRING *secret;
	*data = NULL;
	if (!policy || !key || !key->Buffer)
		return STATUS_INVALID_PARAMETER;
	secret_path(key, path, sizeof path);
	if (!(f = fopen(path, "rb")))
		return STATUS_OBJECT_NAME_NOT_FOUND;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	rewind(f);
	if (size < 0 || size > 0xFFFC || !(secret = calloc(1, sizeof *secret + size + 2))) {
		fclose(f);
		return STATUS_ACCESS_DENIED;
	}
	secret->Buffer = (uint16_t *)(secret + 1);
	secret->Length = secret->MaximumLength = (uint16_t)fread(secret->Buffer, 1, size, f);
	fclose(f);
	*data = secret;
	return STATUS_SUCCESS;
}

uint32_t LsaFreeMemory(void *buffer)
{
	free(buffer);
	return STATUS_SUCCESS;
}

long LsaClose(void *policy)
{
	free(policy);
	return STATUS_SUCCESS;
}

long LsaNtStatusToWinError(long status)
{
	switch ((uint32_t)status) {
	case STATUS_SUCCESS: return 0;
	case STATUS_ACCESS_DENIED: return 5;          /* ERROR_ACCESS_DENIED */
	case STATUS_OBJECT_NAME_NOT_FOUND: return 2;  /* ERROR_FILE_NOT_FOUND */
	case STATUS_INVALID_PARAMETER: return 87;     /* ERROR_INVALID_PARAMETER */
	default: return 317;                          /* ERROR_MR_MID_NOT_FOUND */
	}
}

int LogonUser(const char *user, const char *domain, const char *password, int logon_type, int logon_provider, void **token)
{
	char host[256], line[512], name[256], secret[256];
	const char *accounts = getenv("LOGON_ACCOUNTS");
	FILE *f;
	int valid = 0;
	(void)logon_type; (void)logon_provider;
	if (gethostname(host, sizeof host) != 0)
		return 0;
	host[sizeof host - 1] = 0;
	host[strcspn(host, ".")] = 0;
	if (!user || !domain || !password || strcasecmp(domain, host) != 0 || !accounts || !(f = fopen(accounts, "r")))
		return 0;
	while (!valid && fgets(line, sizeof line, f))
		valid = line[0] != '#' && sscanf(line, "%255s %255s", name, secret) == 2
			&& strcasecmp(name, user) == 0 && strcmp(secret, password) == 0;
	fclose(f);
	if (valid && token)
		*token = malloc(1);
	return valid;
}
