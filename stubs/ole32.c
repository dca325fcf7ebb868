/* Stand-in for ole32.dll under Mono, which has no COM: only CoInitializeSecurity,
   which succeeds once a process and then answers RPC_E_TOO_LATE, as COM does. */
static int initialized;

int CoInitializeSecurity(void *sd, int count, void *services, void *reserved1, int authn,
    int imp, void *auth, int capabilities, void *reserved3)
{
    if (initialized)
        return (int)0x80010119;
    initialized = 1;
    return 0;
}
