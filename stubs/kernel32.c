/*
 * kernel32 timer shim for Mono on Linux.
 *
 * The library's VectorUtils calls QueryPerformanceFrequency/QueryPerformanceCounter from
 * kernel32.dll, which Mono does not have. This file gives both over clock_gettime with a
 * nanosecond counter. The build compiles it with gcc into libkernel32.so next to
 * SysaVo.WinForms.dll, and SysaVo.WinForms.dll.config maps kernel32.dll to it.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;

	if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
		return 0;
	*count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
	return 1;
}
