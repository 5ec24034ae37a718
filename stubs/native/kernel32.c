/*
 * 替身：代替 Windows 的 kernel32.dll 中程序调用、Mono 又不提供的函数（经 MONO_CONFIG 的 dllentry 映射到 libkernel32.so）。
 *   SetSystemTime    只把要设置的 UTC 时间写入 $WINSTUB_LOG，不改系统时钟
 *   GetModuleHandle  返回一个非空句柄（键盘钩子需要）
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { int16_t year, month, dayOfWeek, day, hour, minute, second, milliseconds; } SYSTEMTIME;

int SetSystemTime(const SYSTEMTIME *t)
{
    const char *path = getenv("WINSTUB_LOG");
    FILE *f = path ? fopen(path, "a") : NULL;
    if (f) {
        fprintf(f, "SetSystemTime %04d-%02d-%02d %02d:%02d:%02d.%03d\n",
                t->year, t->month, t->day, t->hour, t->minute, t->second, t->milliseconds);
        fclose(f);
    }
    return 1;
}

void *GetModuleHandle(const void *name)
{
    return (void *)1;
}
