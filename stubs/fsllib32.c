/* Stand-in for fsllib32.dll, the Altiris SVS driver's library: the calls Virtualization makes.
   Layers live in a text file named by SVS_LAYERS (else "svs_layers" in the current folder),
   one a line: GUID, name, type, active (0/1), active on start (0/1), tab-separated.
   Peer layers are not modelled, and there is no product key: FSL2InitSystem refuses every key. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NOT_FOUND 1168
#define PRODUCT_KEY_INVALID 2001
#define MAX_LAYERS 256

typedef struct { unsigned dwStructSize, index, key; int includePeers; } FSL2Find;

typedef struct {
    unsigned dwStructSize;
    int bIsGroup;
    unsigned dwLayerType;
    char name[64], peerName[64], regPath[260], fileRedirPath[260], regRedirPath[260];
    unsigned active, activeOnStart, enabled, majorVersion, minorVersion, lastActivatedTime, createTime, lastRefreshTime;
    char fslGUID[200], peerGUID[200];
    unsigned compressionLevel, flags, visibilityFlags;
} Info;

typedef struct { char guid[100], name[64]; int type, active, activeOnStart; } Layer;

static Layer layers[MAX_LAYERS];
static int count;

static const char *layerFile(void)
{
    const char *file = getenv("SVS_LAYERS");
    return file && *file ? file : "svs_layers";
}

static void load(void)
{
    char line[512];
    FILE *f = fopen(layerFile(), "r");

    count = 0;
    if (!f)
        return;
    while (count < MAX_LAYERS && fgets(line, sizeof line, f)) {
        Layer *l = &layers[count];
        if (sscanf(line, "%99[^\t]\t%63[^\t]\t%d\t%d\t%d", l->guid, l->name, &l->type, &l->active, &l->activeOnStart) == 5)
            count++;
    }
    fclose(f);
}

static void save(void)
{
    FILE *f = fopen(layerFile(), "w");

    for (int i = 0; f && i < count; i++)
        fprintf(f, "%s\t%s\t%d\t%d\t%d\n", layers[i].guid, layers[i].name, layers[i].type, layers[i].active, layers[i].activeOnStart);
    if (f)
        fclose(f);
}

static Layer *find(const char *guid)
{
    load();
    for (int i = 0; i < count; i++)
        if (strcmp(layers[i].guid, guid) == 0)
            return &layers[i];
    return NULL;
}

int FSL2GetProductKey(int productId, char *buf, int cbProductKeyBuffer)
{
    if (cbProductKeyBuffer > 0)
        buf[0] = '\0';
    return ERROR_SUCCESS;
}

int FSL2InitSystem(const char *origProductKey, int productId, int *numDaysRemaining)
{
    *numDaysRemaining = 0;
    return PRODUCT_KEY_INVALID;
}

int FSL2CreateLayer(const char *fslName, int layerType, int createPeer, char *newGuid)
{
    unsigned char r[16];
    char guid[100];
    FILE *random = fopen("/dev/urandom", "rb");

    do {
        fread(r, 1, sizeof r, random);
        sprintf(guid, "{%02X%02X%02X%02X-%02X%02X-%02X%02X-%02X%02X-%02X%02X%02X%02X%02X%02X}",
                r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
    } while (find(guid));
    fclose(random);
    if (count == MAX_LAYERS)
        return ERROR_NOT_FOUND;
    snprintf(layers[count].guid, sizeof layers[count].guid, "%s", guid);
    snprintf(layers[count].name, sizeof layers[count].name, "%s", fslName);
    layers[count].type = layerType;
    layers[count].active = layers[count].activeOnStart = 0;
    count++;
    save();
    strcpy(newGuid, guid);
    return ERROR_SUCCESS;
}

static int setActive(const char *fslGUID, int active)
{
    Layer *l = find(fslGUID);

    if (!l)
        return ERROR_NOT_FOUND;
    l->active = active;
    save();
    return ERROR_SUCCESS;
}

int FSL2ActivateLayer(const char *fslGUID, int bRunAppsInStartupFolder)
{
    return setActive(fslGUID, 1);
}

int FSL2DeactivateLayer(const char *fslGUID, int force, int pPid)
{
    return setActive(fslGUID, 0);
}

int FSL2DeleteLayer(const char *fslGUID, int deletePeer)
{
    Layer *l = find(fslGUID);

    if (!l)
        return ERROR_NOT_FOUND;
    memmove(l, l + 1, (char *)&layers[count] - (char *)(l + 1));
    count--;
    save();
    return ERROR_SUCCESS;
}

int FSL2FindNextLayer(FSL2Find *fslFind, char *fslGUID)
{
    load();
    if (fslFind->index >= (unsigned)count)
        return ERROR_NO_MORE_ITEMS;
    strcpy(fslGUID, layers[fslFind->index++].guid);
    return ERROR_SUCCESS;
}

int FSL2FindFirstLayer(FSL2Find *fslFind, char *fslGUID, int includePeers)
{
    fslFind->index = 0;
    return FSL2FindNextLayer(fslFind, fslGUID);
}

int FSL2FindCloseLayer(FSL2Find *fslFind)
{
    return ERROR_SUCCESS;
}

int FSL2GetLayerInfo(const char *layerId, Info *pInfo)
{
    Layer *l = find(layerId);

    if (!l)
        return ERROR_NOT_FOUND;
    strcpy(pInfo->name, l->name);
    pInfo->dwLayerType = l->type;
    pInfo->active = l->active;
    pInfo->activeOnStart = l->activeOnStart;
    strcpy(pInfo->fslGUID, l->guid);
    return ERROR_SUCCESS;
}

int FSL2GetLayerNameFromGUID(const char *layerId, char *layerName)
{
    Layer *l = find(layerId);

    if (!l)
        return ERROR_NOT_FOUND;
    strcpy(layerName, l->name);
    return ERROR_SUCCESS;
}
