/* Stand-in for mmPartners.dll, the outside licence authority that can't be had here.
   It always refuses, whatever it is given. Built as mmPartners.dll beside MMEDICA.exe. */
#include <stddef.h>

typedef struct
{
    char *DBAlias;
    char *LicKey;
    char *Pass;
} TServiceData;

/* Answers 0 with number 0: the program reads that as an expired licence (11). */
unsigned char CheckLicense(const char *dbAlias, const char *login, const char *password,
                           const char *modul, int *number)
{
    *number = 0;
    return 0;
}

/* Answers 11 and no login. */
unsigned char CreateRole(TServiceData *data, char **login)
{
    *login = NULL;
    return 11;
}
