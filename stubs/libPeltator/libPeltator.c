/*
 * Stand-in for the maker's native licence library libPeltator.System.FS.so (see LicenseManager.cs in
 * ZalnoRen). It makes the letter code of a device from its hardware id and the programme code,
 * and refuses every licence key: the verify functions return INT_MIN, which no key's digit sum equals.
 * No key passes the licence check.
 */
#include <limits.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* Length of a letter code (without the terminating NUL). */
#define LETTER_CODE_LENGTH 16

/* Writes at most size - 1 upper-case letters made from hardware id and programme code, then a NUL. */
static void make_letter_code(const char *hardware_id, const char *programme_code, char *buffer, int size)
{
    uint64_t hash = 1469598103934665603ULL; /* FNV-1a */
    const char *parts[2] = { hardware_id ? hardware_id : "", programme_code ? programme_code : "" };
    int i, n;

    for (i = 0; i < 2; i++)
    {
        const unsigned char *p;
        for (p = (const unsigned char *)parts[i]; *p; p++)
        {
            hash = (hash ^ *p) * 1099511628211ULL;
        }
        hash = (hash ^ 0xff) * 1099511628211ULL;
    }
    n = size - 1 < LETTER_CODE_LENGTH ? size - 1 : LETTER_CODE_LENGTH;
    for (i = 0; i < n; i++)
    {
        hash = hash * 6364136223846793005ULL + 1442695040888963407ULL;
        buffer[i] = (char)('A' + (hash >> 33) % 26);
    }
    buffer[n < 0 ? 0 : n] = '\0';
}

/* ref StringBuilder: the caller passes a pointer to its buffer of bufferSize characters. */
int PeltatorLicGetLetterCode(const char *hardwareId, const char *programmeCode, char **letterCode, int bufferSize)
{
    if (letterCode == NULL || *letterCode == NULL || bufferSize < 1)
    {
        return 0;
    }
    make_letter_code(hardwareId, programmeCode, *letterCode, bufferSize);
    return 1;
}

/* out string: the library hands back a new string (freed by the caller's marshaller). */
int PeltatorLicGetLetterCodeW(const char *hardwareId, const char *programmeCode, char **letterCode, int bufferSize)
{
    if (letterCode == NULL || bufferSize < 1)
    {
        return 0;
    }
    *letterCode = malloc((size_t)bufferSize);
    if (*letterCode == NULL)
    {
        return 0;
    }
    make_letter_code(hardwareId, programmeCode, *letterCode, bufferSize);
    return 1;
}

/* Every key is refused. */
int PeltatorLicVerifyKey(const char *hardwareId, const char *programmeCode, const char *licenseKey)
{
    return INT_MIN;
}

int PeltatorLicVerifyKeyEx(const char *letterCode, const char *licenseKey)
{
    return INT_MIN;
}

int PeltatorLicVerifyKeyExW(const char *letterCode, const char *licenseKey)
{
    return INT_MIN;
}
