/* Stand-in for the two KERNEL32.dll calls that AMOSNLP makes on Linux: a pointer is encoded
   by mixing it with a cookie kept for the process, and decoded by the same mixing. */
#include <stdint.h>
#include <unistd.h>

static uintptr_t cookie;

static uintptr_t process_cookie(void)
{
	if (cookie == 0)
		cookie = ((uintptr_t)getpid() * (uintptr_t)0x9E3779B97F4A7C15ull) | 1;
	return cookie;
}

void *EncodePointer(void *pointer)
{
	return (void *)((uintptr_t)pointer ^ process_cookie());
}

void *DecodePointer(void *pointer)
{
	return (void *)((uintptr_t)pointer ^ process_cookie());
}
