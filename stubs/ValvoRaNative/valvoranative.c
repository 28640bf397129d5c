/*
 * Stand-in for the native half of ValvoRa (014): the C++ engine code that was linked into the original
 * mixed assembly. Only the natives that ValvoRa's managed code calls are here: InitDLL's steps,
 * GetHLRCText, the screen-definition table (FindScreen, getCurrentScn and the helpers the managed
 * ScreenDefControl uses to fill it), the per-connection context and StripPCH; plus CoInitialize and
 * CoUninitialize, which ValvoRa.dll.config maps here from ole32. The terminal sessions themselves live in
 * the emulation service stand-in (stubs/FVTermService), reached from managed code (stubs/FVTermLink).
 * Built with gcc by ValvoRa/ValvoRa.csproj into libvalvoranative.so beside ValvoRa.dll.
 */
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <stdio.h>
#include <pthread.h>

/* The return codes of the engine calls (FVTermLink.RC). */
static const char *rcText[] = {
	"OK",
	"no session with this key",
	"no session available in the pool",
	"the server is on hold",
	"the session table is full",
	"keyboard locked",
	"protected field",
	"unknown key mnemonic",
	"offset outside the screen",
	"file transfer failed",
	"terminal service not available",
	"not connected",
	"no answer in time",
	"host not configured"
};

const char *GetHLRCText(unsigned short rc)
{
	static __thread char other[48];
	if (rc < sizeof(rcText) / sizeof(rcText[0]))
		return rcText[rc];
	snprintf(other, sizeof(other), "return code %u", rc);
	return other;
}

/* State set up by InitDLL's steps. */
static int comInits;
static void *sia;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* InitDLL's steps that set up what only the native engine itself used (its trace, key and clean tables,
   terminal size, key seed): the service stand-in holds all of that, so they have nothing to do here. */
void GetRegistrySettings(void) { }
void InitTrace(void) { }
void InitCustVTKeys(void) { }
void InitCleanTableA(void) { }
void InitTermInfo(void) { }
void SeedSessionKey(void) { }

int ConnectTermService(void)
{
	/* The shared information area the engine kept with its service. */
	pthread_mutex_lock(&lock);
	if (sia == NULL)
		sia = calloc(1, 154168);
	pthread_mutex_unlock(&lock);
	return sia != NULL ? 1 : 0;
}

void *GetSIA(void)
{
	return sia;
}

int CoInitialize(void *reserved)
{
	pthread_mutex_lock(&lock);
	comInits++;
	pthread_mutex_unlock(&lock);
	return 0;
}

void CoUninitialize(void)
{
	pthread_mutex_lock(&lock);
	if (comInits > 0)
		comInits--;
	pthread_mutex_unlock(&lock);
}

/* Strips leading blanks of a token (and trailing ones, in place). */
char *StripPCH(char *token)
{
	char *end;
	if (token == NULL)
		return token;
	while (*token == ' ' || *token == '\t')
		token++;
	end = token + strlen(token);
	while (end > token && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n'))
		*--end = '\0';
	return token;
}

/* Screen definitions: one entry per screen of a loaded definition file, plus "default". */
typedef struct SCN {
	char name[64];
	char fullName[130];
	int appID;
	int treatAsDefault;
	struct SCN *next;
} SCN;

typedef struct APP {
	char name[64];
	int appID;
	struct APP *next;
} APP;

typedef struct WHCONTEXT {
	int slot;
	SCN *current;
} WHCONTEXT;

static SCN defaultScn;
static SCN *scnList;
static APP *appList;
static int nextAppID = 1;

void InitScreenDefs(void)
{
	pthread_mutex_lock(&lock);
	strcpy(defaultScn.name, "default");
	strcpy(defaultScn.fullName, "default");
	defaultScn.treatAsDefault = 1;
	if (scnList == NULL)
		scnList = &defaultScn;
	pthread_mutex_unlock(&lock);
}

/* The application ID for an application name; a new name gets the next ID. */
int GetAppID(const char *app)
{
	APP *a;
	int id;
	if (app == NULL || *app == '\0')
		return 0;
	pthread_mutex_lock(&lock);
	for (a = appList; a != NULL; a = a->next)
		if (strcasecmp(a->name, app) == 0)
			break;
	if (a == NULL && (a = calloc(1, sizeof(APP))) != NULL) {
		snprintf(a->name, sizeof(a->name), "%s", app);
		a->appID = nextAppID++;
		a->next = appList;
		appList = a;
	}
	id = a != NULL ? a->appID : 0;
	pthread_mutex_unlock(&lock);
	return id;
}

/* Adds (or finds) the screen app.name for an application ID. */
SCN *AddScreenDef(const char *app, const char *name, int appID)
{
	SCN *s;
	pthread_mutex_lock(&lock);
	for (s = scnList; s != NULL; s = s->next)
		if (s->appID == appID && strcasecmp(s->name, name) == 0)
			break;
	if (s == NULL && (s = calloc(1, sizeof(SCN))) != NULL) {
		snprintf(s->name, sizeof(s->name), "%s", name);
		snprintf(s->fullName, sizeof(s->fullName), "%s.%s", app, name);
		s->appID = appID;
		s->next = scnList;
		scnList = s;
	}
	pthread_mutex_unlock(&lock);
	return s;
}

/* Finds a screen by name ("name" or "app.name"); appID 0 searches every application. */
SCN *FindScreen(void *linkCtl, const char *name, int appID)
{
	SCN *s;
	if (name == NULL)
		return NULL;
	pthread_mutex_lock(&lock);
	for (s = scnList; s != NULL; s = s->next)
		if ((appID == 0 || s->appID == appID || s == &defaultScn)
				&& (strcasecmp(s->name, name) == 0 || strcasecmp(s->fullName, name) == 0))
			break;
	pthread_mutex_unlock(&lock);
	return s;
}

const char *ScnFullName(SCN *s) { return s->fullName; }
int ScnTreatAsDefault(SCN *s) { return s->treatAsDefault; }

/* One context a connection: it holds the connection's current screen. */
WHCONTEXT *InitThreadHLContext(int slot)
{
	WHCONTEXT *ctx = calloc(1, 448);
	if (ctx != NULL) {
		ctx->slot = slot;
		ctx->current = &defaultScn;
	}
	return ctx;
}

void SetCurrentScn(WHCONTEXT *ctx, SCN *s)
{
	if (ctx != NULL)
		ctx->current = s != NULL ? s : &defaultScn;
}

void FreeHLContext(WHCONTEXT *ctx)
{
	free(ctx);
}

SCN *getCurrentScn(WHCONTEXT *ctx)
{
	return ctx != NULL && ctx->current != NULL ? ctx->current : &defaultScn;
}
