/*
 * Stand-in for winmm.dll (Windows MCI), which Mono on Linux does not have: a native library that
 * Mono finds as libwinmm.so beside AudioServer.exe. It answers the mciSendString commands that
 * Server sends to the alias Pesma and keeps the playback position in milliseconds: the time
 * played since play or resume, frozen while paused, set by seek, 0 after stop. No sound is made.
 */
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

/* MCI error codes (MCIERR_BASE 256 plus the error's number) */
#define MCIERR_UNRECOGNIZED_COMMAND 261
#define MCIERR_INVALID_DEVICE_NAME 263
#define MCIERR_FILE_NOT_FOUND 275

static int opened, playing;
static long long position_ms, started_ms;

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000LL + t.tv_nsec / 1000000;
}

static long long position(void)
{
    return playing ? position_ms + now_ms() - started_ms : position_ms;
}

long mciSendString(const char *command, char *returnString, int returnLength, void *callback)
{
    char verb[32], alias[32], file[4096];
    long long value;

    if (sscanf(command, "open \"%4095[^\"]\" type mpegvideo alias %31s", file, alias) == 2) {
        if (access(file, R_OK) != 0)
            return MCIERR_FILE_NOT_FOUND;
        opened = 1;
        playing = 0;
        position_ms = 0;
        return 0;
    }
    if (sscanf(command, "%31s %31s", verb, alias) != 2 || strcmp(alias, "Pesma") != 0 || !opened)
        return MCIERR_INVALID_DEVICE_NAME;
    if (strcmp(verb, "play") == 0 || strcmp(verb, "resume") == 0) {
        position_ms = position();
        started_ms = now_ms();
        playing = 1;
    } else if (strcmp(verb, "pause") == 0) {
        position_ms = position();
        playing = 0;
    } else if (strcmp(verb, "stop") == 0) {
        playing = 0;
        position_ms = 0;
    } else if (strcmp(verb, "close") == 0) {
        opened = playing = 0;
        position_ms = 0;
    } else if (sscanf(command, "seek Pesma to %lld", &value) == 1) {
        playing = 0;
        position_ms = value;
    } else if (strcmp(command, "status Pesma position") == 0) {
        if (returnString != NULL && returnLength > 0)
            snprintf(returnString, returnLength, "%lld", position());
    } else if (strcmp(verb, "set") != 0 && strcmp(verb, "setaudio") != 0) {
        return MCIERR_UNRECOGNIZED_COMMAND;
    }
    return 0;
}
