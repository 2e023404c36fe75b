/* Stand-in for mivenia's engine picdb.dll: login, export of the database file, comm.exe command file. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int connected;
static char tmpFile[4096];

int WebConnectToDB(const char *user, const char *password)
{
	const char *u = getenv("PICDB_USER"), *p = getenv("PICDB_PASSWORD");
	connected = u && p && !strcmp(user, u) && !strcmp(password, p);
	return connected;
}

int export(int showProgress)
{
	const char *db = getenv("PICDB_DB");
	char name[4096], buf[65536];
	FILE *in, *out;
	long size, done = 0;
	size_t n;
	int rc;
	if(!connected || !db || !(in = fopen(db, "rb")))
		return 1;
	snprintf(name, sizeof name, "%s.export", db);
	if(!(out = fopen(name, "wb")))
	{
		fclose(in);
		return 1;
	}
	fseek(in, 0, SEEK_END);
	size = ftell(in);
	rewind(in);
	while((n = fread(buf, 1, sizeof buf, in)) > 0 && fwrite(buf, 1, n, out) == n)
	{
		done += n;
		if(showProgress)
		{
			printf("%ld%%\n", done * 100 / size);
			fflush(stdout);
		}
	}
	rc = (done != size) | (fclose(out) != 0);
	fclose(in);
	return rc;
}

int WebSetTmpFile(const char *fileName)
{
	snprintf(tmpFile, sizeof tmpFile, "%s", fileName);
	return 0;
}

int WebDeleteTmpFile(void)
{
	return remove(tmpFile);
}
