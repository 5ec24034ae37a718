/*
 * 替身：代替 Windows 的 user32.dll（只有程序调用的函数），由 Mono 以 libuser32.so 的名称加载。
 *   SetWindowsHookEx(WH_KEYBOARD_LL)  X 显示上的按键（XRecord）交给已安装的钩子过程
 *   CallNextHookEx / UnhookWindowsHookEx / GetAsyncKeyState
 *   SendInput         按键和文本经 XTest 发到 X 显示，并写入 $WINSTUB_LOG（"SendInput ..."）
 *   GetLastInputInfo  空闲时间来自 XScreenSaver，再加上环境变量 USER32_STUB_IDLE_MS（测试用）
 *   LockWorkStation   只记录，不锁定
 * 处理过的按键无法在 X 上拦截，Handled 只影响钩子链。
 */
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <X11/extensions/record.h>
#include <X11/extensions/scrnsaver.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef intptr_t (*HOOKPROC)(int code, uintptr_t wParam, void *lParam);

typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; uintptr_t dwExtraInfo; } KEYBDINPUT;
typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;
typedef struct { uint32_t cbSize, dwTime; } LASTINPUTINFO;

#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define KEYEVENTF_KEYUP 0x2
#define KEYEVENTF_UNICODE 0x4
#define LLKHF_INJECTED 0x10
#define LLKHF_UP 0x80
#define MAX_HOOKS 16
#define MAX_PENDING 256

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static HOOKPROC hooks[MAX_HOOKS];
static int hook_count;
static int key_down[256];
static int record_started;
static int record_live;   /* 1：XRecord 已在记录；-1：无法记录 */
static pthread_cond_t live_changed = PTHREAD_COND_INITIALIZER;
static Display *out_display;

/* 自己发出的按键：XRecord 看到它们时标为注入 */
static struct { int keycode, press; uintptr_t extra; } pending[MAX_PENDING];
static int pending_count;

static const struct { unsigned vk; KeySym sym; } keymap[] = {
    {0x08, XK_BackSpace}, {0x09, XK_Tab}, {0x0D, XK_Return}, {0x13, XK_Pause}, {0x14, XK_Caps_Lock},
    {0x1B, XK_Escape}, {0x20, XK_space}, {0x21, XK_Prior}, {0x22, XK_Next}, {0x23, XK_End}, {0x24, XK_Home},
    {0x25, XK_Left}, {0x26, XK_Up}, {0x27, XK_Right}, {0x28, XK_Down}, {0x2C, XK_Print}, {0x2D, XK_Insert},
    {0x2E, XK_Delete}, {0x5B, XK_Super_L}, {0x5C, XK_Super_R}, {0x5D, XK_Menu},
    {0xA0, XK_Shift_L}, {0xA1, XK_Shift_R}, {0xA2, XK_Control_L}, {0xA3, XK_Control_R},
    {0xA4, XK_Alt_L}, {0xA5, XK_Alt_R}, {0x10, XK_Shift_L}, {0x11, XK_Control_L}, {0x12, XK_Alt_L},
    {0xBA, XK_semicolon}, {0xBB, XK_equal}, {0xBC, XK_comma}, {0xBD, XK_minus}, {0xBE, XK_period},
    {0xBF, XK_slash}, {0xC0, XK_grave}, {0xDB, XK_bracketleft}, {0xDC, XK_backslash}, {0xDD, XK_bracketright},
    {0xDE, XK_apostrophe},
};

static unsigned keysym_to_vk(KeySym sym)
{
    if (sym >= XK_a && sym <= XK_z) return 'A' + (sym - XK_a);
    if (sym >= XK_A && sym <= XK_Z) return 'A' + (sym - XK_A);
    if (sym >= XK_0 && sym <= XK_9) return '0' + (sym - XK_0);
    if (sym >= XK_F1 && sym <= XK_F24) return 0x70 + (sym - XK_F1);
    if (sym >= XK_KP_0 && sym <= XK_KP_9) return 0x60 + (sym - XK_KP_0);
    for (size_t i = 0; i < sizeof keymap / sizeof keymap[0]; i++)
        if (keymap[i].sym == sym) return keymap[i].vk;
    return 0;
}

static KeySym vk_to_keysym(unsigned vk)
{
    if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + (vk - 0x70);
    if (vk >= 0x60 && vk <= 0x69) return XK_KP_0 + (vk - 0x60);
    for (size_t i = 0; i < sizeof keymap / sizeof keymap[0]; i++)
        if (keymap[i].vk == vk) return keymap[i].sym;
    return NoSymbol;
}

static uint32_t tick_count(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

static void log_line(const char *text)
{
    const char *path = getenv("WINSTUB_LOG");
    FILE *f = path ? fopen(path, "a") : NULL;
    if (f) { fprintf(f, "%s\n", text); fclose(f); }
}

struct hook_call { HOOKPROC *hooks; int count, press; KBDLLHOOKSTRUCT info; };

static void *call_hooks(void *arg)
{
    struct hook_call *call = arg;
    for (int i = call->count - 1; i >= 0; i--)
        call->hooks[i](0, call->press ? WM_KEYDOWN : WM_KEYUP, &call->info);
    return NULL;
}

static void set_record_live(int live)
{
    pthread_mutex_lock(&lock);
    if (!record_live) record_live = live;
    pthread_cond_broadcast(&live_changed);
    pthread_mutex_unlock(&lock);
}

static void on_record(XPointer display, XRecordInterceptData *data)
{
    if (data->category == XRecordStartOfData) set_record_live(1);
    if (data->category == XRecordFromServer && data->data_len > 0) {
        int type = data->data[0] & 0x7f, keycode = data->data[1];
        if (type == KeyPress || type == KeyRelease) {
            int press = type == KeyPress;
            unsigned vk = keysym_to_vk(XkbKeycodeToKeysym((Display *)display, keycode, 0, 0));
            KBDLLHOOKSTRUCT info = { vk, (uint32_t)keycode, press ? 0 : LLKHF_UP, tick_count(), 0 };
            HOOKPROC current[MAX_HOOKS];
            int count;
            pthread_mutex_lock(&lock);
            if (pending_count > 0 && pending[0].keycode == keycode && pending[0].press == press) {
                info.flags |= LLKHF_INJECTED;
                info.dwExtraInfo = pending[0].extra;
                memmove(pending, pending + 1, --pending_count * sizeof pending[0]);
            }
            count = hook_count;
            memcpy(current, hooks, sizeof hooks);
            pthread_mutex_unlock(&lock);
            /* 钩子在一个短暂的线程中调用：它进入托管代码后随线程结束而脱离 Mono，
               所以本线程（一直阻塞在 XRecord 中）不会阻止程序退出。
               修饰键状态在调用钩子之后才更新，和 Windows 一样。 */
            if (vk) {
                struct hook_call call = { current, count, press, info };
                pthread_t thread;
                if (pthread_create(&thread, NULL, call_hooks, &call) == 0) pthread_join(thread, NULL);
                key_down[vk & 0xff] = press;
            }
        }
    }
    XRecordFreeData(data);
}

static void *record_thread(void *unused)
{
    Display *control = XOpenDisplay(NULL), *data = XOpenDisplay(NULL);
    if (!control || !data) { set_record_live(-1); return NULL; }
    XRecordRange *range = XRecordAllocRange();
    range->device_events.first = KeyPress;
    range->device_events.last = KeyRelease;
    XRecordClientSpec clients = XRecordAllClients;
    XRecordContext context = XRecordCreateContext(control, 0, &clients, 1, &range, 1);
    XSync(control, False);
    XRecordEnableContext(data, context, on_record, (XPointer)control);
    set_record_live(-1);
    return NULL;
}

intptr_t SetWindowsHookEx(int idHook, HOOKPROC proc, void *module, uint32_t threadId)
{
    pthread_mutex_lock(&lock);
    if (hook_count == MAX_HOOKS) { pthread_mutex_unlock(&lock); return 0; }
    hooks[hook_count++] = proc;
    if (!record_started) {
        pthread_t thread;
        XInitThreads();
        record_started = pthread_create(&thread, NULL, record_thread, NULL) == 0;
    }
    /* 像 Windows 一样，返回时钩子已经能看到之后的每个按键 */
    while (record_started && !record_live) pthread_cond_wait(&live_changed, &lock);
    pthread_mutex_unlock(&lock);
    return (intptr_t)proc;
}

int UnhookWindowsHookEx(intptr_t hook)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < hook_count; i++)
        if ((intptr_t)hooks[i] == hook) {
            memmove(hooks + i, hooks + i + 1, (hook_count - i - 1) * sizeof hooks[0]);
            hook_count--;
            found = 1;
            break;
        }
    pthread_mutex_unlock(&lock);
    return found;
}

/* 替身对每个钩子都调用一次，所以链上的下一个已经由替身负责 */
intptr_t CallNextHookEx(intptr_t hook, int code, uintptr_t wParam, void *lParam)
{
    return 0;
}

int16_t GetAsyncKeyState(int vk)
{
    int down;
    switch (vk) {
    case 0x10: down = key_down[0xA0] || key_down[0xA1] || key_down[0x10]; break;
    case 0x11: down = key_down[0xA2] || key_down[0xA3] || key_down[0x11]; break;
    case 0x12: down = key_down[0xA4] || key_down[0xA5] || key_down[0x12]; break;
    default: down = key_down[vk & 0xff];
    }
    return down ? (int16_t)0x8000 : 0;
}

/* 找到能打出 sym 的键码；没有时临时改一个空闲键码的映射 */
static int keycode_for(KeySym sym, int *shift, int *remapped)
{
    int keycode = XKeysymToKeycode(out_display, sym);
    *shift = 0;
    *remapped = 0;
    if (keycode && XkbKeycodeToKeysym(out_display, keycode, 0, 0) == sym) return keycode;
    if (keycode && XkbKeycodeToKeysym(out_display, keycode, 0, 1) == sym) { *shift = 1; return keycode; }
    int min, max, per;
    XDisplayKeycodes(out_display, &min, &max);
    KeySym *syms = XGetKeyboardMapping(out_display, min, max - min + 1, &per);
    for (keycode = max; keycode >= min; keycode--) {
        int empty = 1;
        for (int j = 0; j < per; j++) if (syms[(keycode - min) * per + j] != NoSymbol) empty = 0;
        if (empty) break;
    }
    XFree(syms);
    if (keycode < min) return 0;
    KeySym pair[2] = { sym, sym };
    XChangeKeyboardMapping(out_display, keycode, 2, pair, 1);
    XSync(out_display, False);
    usleep(20000);
    *remapped = 1;
    return keycode;
}

static void fake_key(int keycode, int press, uintptr_t extra)
{
    pthread_mutex_lock(&lock);
    if (record_started && pending_count < MAX_PENDING) {
        pending[pending_count].keycode = keycode;
        pending[pending_count].press = press;
        pending[pending_count++].extra = extra;
    }
    pthread_mutex_unlock(&lock);
    XTestFakeKeyEvent(out_display, keycode, press, CurrentTime);
}

uint32_t SendInput(uint32_t count, INPUT *inputs, int size)
{
    static pthread_mutex_t send_lock = PTHREAD_MUTEX_INITIALIZER;
    char line[4096] = "SendInput ";
    size_t used = strlen(line);
    pthread_mutex_lock(&send_lock);
    if (!out_display) { XInitThreads(); out_display = XOpenDisplay(NULL); }
    for (uint32_t i = 0; i < count; i++) {
        KEYBDINPUT *ki = &inputs[i].u.ki;
        int press = !(ki->dwFlags & KEYEVENTF_KEYUP);
        if (ki->dwFlags & KEYEVENTF_UNICODE) {
            unsigned c = ki->wScan;
            if (press && used + 8 < sizeof line) {   /* UTF-8 写入日志 */
                if (c < 0x80) line[used++] = (char)c;
                else if (c < 0x800) { line[used++] = 0xC0 | c >> 6; line[used++] = 0x80 | (c & 0x3F); }
                else { line[used++] = 0xE0 | c >> 12; line[used++] = 0x80 | ((c >> 6) & 0x3F); line[used++] = 0x80 | (c & 0x3F); }
                line[used] = 0;
            }
            if (!out_display || !press) continue;
            KeySym sym = c == '\n' || c == '\r' ? XK_Return : c == '\t' ? XK_Tab
                       : (c >= 0x20 && c < 0x7f) || (c >= 0xa0 && c <= 0xff) ? c : 0x01000000 | c;
            int shift, remapped, keycode = keycode_for(sym, &shift, &remapped);
            int shift_code = XKeysymToKeycode(out_display, XK_Shift_L);
            if (!keycode) continue;
            if (shift) fake_key(shift_code, 1, ki->dwExtraInfo);
            fake_key(keycode, 1, ki->dwExtraInfo);
            fake_key(keycode, 0, ki->dwExtraInfo);
            if (shift) fake_key(shift_code, 0, ki->dwExtraInfo);
            XSync(out_display, False);
            if (remapped) {
                KeySym none[2] = { NoSymbol, NoSymbol };
                usleep(20000);
                XChangeKeyboardMapping(out_display, keycode, 2, none, 1);
            }
        } else {
            if (press && used + 6 < sizeof line)
                used += snprintf(line + used, sizeof line - used, "[%02X]", ki->wVk);
            KeySym sym = vk_to_keysym(ki->wVk);
            if (out_display && sym != NoSymbol)
                fake_key(XKeysymToKeycode(out_display, sym), press, ki->dwExtraInfo);
        }
    }
    if (out_display) XSync(out_display, False);
    pthread_mutex_unlock(&send_lock);
    log_line(line);
    return count;
}

int GetLastInputInfo(LASTINPUTINFO *info)
{
    static Display *display;
    unsigned long idle = 0;
    const char *extra = getenv("USER32_STUB_IDLE_MS");
    if (!display) display = XOpenDisplay(NULL);
    if (display) {
        XScreenSaverInfo *saver = XScreenSaverAllocInfo();
        if (XScreenSaverQueryInfo(display, DefaultRootWindow(display), saver)) idle = saver->idle;
        XFree(saver);
    }
    if (extra) idle += strtoul(extra, NULL, 10);
    info->dwTime = tick_count() - (uint32_t)idle;
    return 1;
}

int LockWorkStation(void)
{
    log_line("LockWorkStation");
    return 1;
}
