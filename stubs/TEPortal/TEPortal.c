/*
 * Stand-in for the instrument's native portal library (TEPortal.dll / TEPortal64.dll), which is the
 * mapping software's own and cannot be had here. It exports the entry points that Fenvaza.Pathfinder
 * calls and does their work in memory and in a sample folder named by the environment variable
 * TEPORTAL_SAMPLE_FOLDER, which stands for the running mapping software:
 *   parameters.txt      "code value" lines: the SI (2xx) and image (1xx) parameters
 *   *.tif with *.csv    the maps that an SI acquisition leaves
 *   <name>.project      project settings saved under a name (written here)
 *   TEPortal.log        the mapping software's log (written here)
 * A change of the variable stands for another run of the mapping software: its parameters are read
 * anew and the run and save states start over. The licence check always refuses.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define NO_ERROR 0
#define ERROR (-1)
#define MAX_PARAMETERS 64
#define SI_FRAME_TIME 202
#define SI_NUM_FRAMES 203

typedef struct { int code, value; } parameter;
typedef struct { parameter items[MAX_PARAMETERS]; int count; } parameter_set;

static char loaded_folder[4096];
static int connected;
static parameter_set live, retrieved;
static int save_status;
static char base_name[256] = "map";
static int running;
static double run_end;
static int termination_state = -1, how_terminated = -1;

static const char *sample_folder(void) { return getenv("TEPORTAL_SAMPLE_FOLDER"); }

static int sample_exists(void)
{
    struct stat st;
    const char *folder = sample_folder();
    return folder && stat(folder, &st) == 0 && S_ISDIR(st.st_mode);
}

static void sample_path(char *path, size_t size, const char *name, const char *extension)
{
    snprintf(path, size, "%s/%s%s", sample_folder(), name, extension);
}

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static int read_parameters(const char *path, parameter_set *set)
{
    FILE *file = fopen(path, "r");
    parameter p;
    if (!file)
        return ERROR;
    set->count = 0;
    while (set->count < MAX_PARAMETERS && fscanf(file, "%d %d", &p.code, &p.value) == 2)
        set->items[set->count++] = p;
    fclose(file);
    return NO_ERROR;
}

static parameter *find_parameter(parameter_set *set, int code)
{
    for (int i = 0; i < set->count; i++)
        if (set->items[i].code == code)
            return &set->items[i];
    return NULL;
}

static int get_parameter(parameter_set *set, int code, int *value)
{
    parameter *p = find_parameter(set, code);
    if (!p)
        return ERROR;
    *value = p->value;
    return NO_ERROR;
}

/* Ends the run successfully; how: 0 stopped, 2 normally. */
static void end_run(int how)
{
    running = 0;
    termination_state = 0;
    how_terminated = how;
}

/* Ends a run whose time is up, as the mapping software does by itself. */
static void update_run(void)
{
    if (running && now() >= run_end)
        end_run(2);
}

static int copy_file(const char *from, const char *to)
{
    char buffer[65536];
    size_t n;
    FILE *in = fopen(from, "rb"), *out = in ? fopen(to, "wb") : NULL;
    if (!out) {
        if (in)
            fclose(in);
        return ERROR;
    }
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    return fclose(out) == 0 ? NO_ERROR : ERROR;
}

/* Reads the parameters of the sample folder named now, unless they are the ones read last. */
static void follow_sample(void)
{
    char path[4096];
    if (!sample_exists() || strcmp(sample_folder(), loaded_folder) == 0)
        return;
    snprintf(loaded_folder, sizeof loaded_folder, "%s", sample_folder());
    sample_path(path, sizeof path, "parameters", ".txt");
    live.count = retrieved.count = 0;
    read_parameters(path, &live);
    save_status = running = 0;
    termination_state = how_terminated = -1;
}

int TEVB_Connect(void)
{
    follow_sample();
    if (!sample_exists())
        return ERROR;
    connected = 1;
    return NO_ERROR;
}

void TEVB_Disconnect(void) { connected = 0; }

int TEVB_IsDetectorReady(void)
{
    follow_sample();
    return connected && sample_exists() ? NO_ERROR : ERROR;
}

int TEVB_CheckLicenseKey(int option) { (void)option; return ERROR; }

int TEVB_RetrieveSIParameters(void)
{
    if (!connected)
        return ERROR;
    retrieved = live;
    return NO_ERROR;
}

int TEVB_LoadSIParameters(void)
{
    if (!connected)
        return ERROR;
    live = retrieved;
    return NO_ERROR;
}

int TEVB_GetSIParameter(int code, int *value) { return get_parameter(&retrieved, code, value); }

int TEVB_SetSIParameter(int code, int value)
{
    parameter *p = find_parameter(&retrieved, code);
    if (!p)
        return ERROR;
    p->value = value;
    return NO_ERROR;
}

int TEVB_GetImageParameter(int code, int *value) { return get_parameter(&live, code, value); }

int TEVB_SaveProjectSettings(const char *name)
{
    char path[4096];
    FILE *file;
    if (!connected || !name || !*name)
        return ERROR;
    sample_path(path, sizeof path, name, ".project");
    if (!(file = fopen(path, "w")))
        return ERROR;
    for (int i = 0; i < live.count; i++)
        fprintf(file, "%d %d\n", live.items[i].code, live.items[i].value);
    fclose(file);
    save_status = 1; /* done OK */
    return NO_ERROR;
}

int TEVB_GetSaveProjectSettingsStatus(int *status)
{
    *status = save_status;
    return NO_ERROR;
}

int TEVB_RestoreProjectSettings(const char *name)
{
    char path[4096];
    if (!connected || !name || !*name)
        return ERROR;
    sample_path(path, sizeof path, name, ".project");
    return read_parameters(path, &live);
}

int TEVB_SetBaseName(const char *name)
{
    if (!name || !*name || strlen(name) >= sizeof base_name)
        return ERROR;
    strcpy(base_name, name);
    return NO_ERROR;
}

int TEVB_StartSIAcq(void)
{
    int frame_time_ms = 0, frames = 0;
    update_run();
    if (!connected || running)
        return ERROR;
    get_parameter(&live, SI_FRAME_TIME, &frame_time_ms);
    get_parameter(&live, SI_NUM_FRAMES, &frames);
    running = 1;
    run_end = now() + frame_time_ms * (double)frames / 1000.0;
    termination_state = how_terminated = -1;
    return NO_ERROR;
}

int TEVB_SIAcqRunning(int *status)
{
    if (!connected)
        return ERROR;
    update_run();
    *status = running;
    return NO_ERROR;
}

int TEVB_StopSIAcq(void)
{
    update_run();
    if (running)
        end_run(0);
    return NO_ERROR;
}

int TEVB_GetCompletedAcqStatus(int *acquiring, int *state, int *how)
{
    update_run();
    *acquiring = running;
    *state = termination_state;
    *how = how_terminated;
    return NO_ERROR;
}

/* Writes each map of the sample folder (*.tif with its .csv) into the folder, named with the base name. */
int TEVB_SaveMapFiles(const char *folder)
{
    struct stat st;
    struct dirent *entry;
    DIR *dir;
    int result = NO_ERROR;
    update_run();
    if (running || termination_state == -1 || !folder || stat(folder, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR;
    if (!(dir = opendir(sample_folder())))
        return ERROR;
    while ((entry = readdir(dir)) != NULL) {
        char name[1024], from[4096], to[4096];
        size_t length = strlen(entry->d_name);
        if (length < 5 || length >= sizeof name || strcmp(entry->d_name + length - 4, ".tif") != 0)
            continue;
        snprintf(name, sizeof name, "%.*s", (int)(length - 4), entry->d_name);
        sample_path(from, sizeof from, name, ".tif");
        snprintf(to, sizeof to, "%s/%s_%s.tif", folder, base_name, name);
        if (copy_file(from, to) != NO_ERROR)
            result = ERROR;
        sample_path(from, sizeof from, name, ".csv");
        snprintf(to, sizeof to, "%s/%s_%s.csv", folder, base_name, name);
        if (copy_file(from, to) != NO_ERROR)
            result = ERROR;
    }
    closedir(dir);
    return result;
}

static int write_log(const char *level, const char *text, const char *file, int line)
{
    char path[4096];
    FILE *log;
    if (!sample_exists())
        return ERROR;
    sample_path(path, sizeof path, "TEPortal", ".log");
    if (!(log = fopen(path, "a")))
        return ERROR;
    fprintf(log, "%s %s (%s:%d)\n", level, text ? text : "", file ? file : "", line);
    fclose(log);
    return NO_ERROR;
}

int TEVB_LogInfo(const char *text, const char *file, int line) { return write_log("INFO", text, file, line); }

int TEVB_LogError(const char *text, const char *file, int line) { return write_log("ERROR", text, file, line); }
