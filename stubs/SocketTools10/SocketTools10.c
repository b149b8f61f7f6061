/*
 * Stand-in for SocketTools10.Interop.dll, the native HTTP client library behind 001's
 * SocketTools.HttpClient. Only the entry points that the component's reachable paths call are
 * here. Its runtime licence stays in force: ValidateLicense and HttpInitializeClass always
 * refuse, so no connection is ever opened and every client handle given to the calls below is
 * invalid. The rest does its real work: the last error and its text, URL parse/build, address
 * parse/format, host and service look-ups. Strings arrive as UTF-8 (Mono's CharSet.Ansi).
 * Built by gcc into libSocketTools10.so, mapped in 001_SocketTools/SocketTools.dll.config.
 */
#include <arpa/inet.h>
#include <ctype.h>
#include <netdb.h>
#include <netinet/in.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <unistd.h>

#define INVALID_PARAMETER     0x8004271Eu
#define INVALID_HANDLE        0x80042736u
#define HOSTNAME_NOT_FOUND    0x80042AFAu
#define HOSTNAME_NOT_RESOLVED 0x80042AFCu
#define INVALID_LICENSE       0x80042EE1u
#define PRODUCT_NOT_LICENSED  0x80042EE2u
#define INVALID_HOST_ADDRESS  0x80042EE5u
#define INVALID_SERVICE_NAME  0x80042EE7u

static __thread unsigned int last_error;

static const struct { unsigned int code; const char *text; } error_texts[] = {
    { INVALID_PARAMETER,     "Invalid parameter" },
    { INVALID_HANDLE,        "Invalid handle" },
    { 0x80042748u,           "Already connected" },
    { 0x80042749u,           "Not connected" },
    { HOSTNAME_NOT_FOUND,    "Host name not found" },
    { HOSTNAME_NOT_RESOLVED, "Host name not resolved" },
    { INVALID_LICENSE,       "Invalid license key" },
    { PRODUCT_NOT_LICENSED,  "Product not licensed" },
    { INVALID_HOST_ADDRESS,  "Invalid host address" },
    { 0x80042EE6u,           "Invalid service port" },
    { INVALID_SERVICE_NAME,  "Invalid service name" },
};

static int fail(unsigned int code)
{
    last_error = code;
    return -1;
}

static int copy_out(char *buf, int size, const char *text)
{
    int n = (int)strlen(text);
    if (size <= 0) return 0;
    if (n >= size) n = size - 1;
    memcpy(buf, text, n);
    buf[n] = 0;
    return n;
}

unsigned int HttpGetLastError(void) { return last_error; }

void HttpSetLastError(unsigned int code) { last_error = code; }

int HttpGetErrorString(unsigned int code, char *buf, int size)
{
    size_t i;
    for (i = 0; i < sizeof error_texts / sizeof error_texts[0]; i++)
        if (error_texts[i].code == code) return copy_out(buf, size, error_texts[i].text);
    if (size > 0) buf[0] = 0;
    return 0;
}

/* The licence: always refused, whatever the key. */
int ValidateLicense(const char *key, unsigned int *type, unsigned int *flags)
{
    *type = *flags = 0;
    last_error = INVALID_LICENSE;
    return 0;
}

int HttpInitializeClass(const char *key, unsigned int reserved)
{
    last_error = PRODUCT_NOT_LICENSED;
    return 0;
}

int HttpGetVersionString(char *buf, int size) { return copy_out(buf, size, "10.0 (stand-in)"); }

/* The calls that take a client handle: none is ever opened, so each handle is invalid. */
int HttpGetLocalAddress(void *h, int family, void *addr, int *port) { return fail(INVALID_HANDLE); }
int HttpGetFileSizeEx(void *h, const char *file, unsigned long long *size) { return fail(INVALID_HANDLE); }
int HttpGetFileTime(void *h, const char *file, void *time, int localize) { return fail(INVALID_HANDLE); }
int HttpRead(void *h, void *buf, int len) { return fail(INVALID_HANDLE); }

unsigned int HttpGetFirstCookie(void *h, char *name, int *nlen, char *value, int *vlen)
{
    fail(INVALID_HANDLE);
    return 0;
}

int HttpGetCookie(void *h, const char *name, char *value, int vlen, char *path, int plen,
                  char *domain, int dlen, void *expires, unsigned int *flags)
{
    fail(INVALID_HANDLE);
    return 0;
}

/* URLs: service type 1 is http, 2 is https. HttpParseUrl returns one malloc'd block (struct and
 * strings) that the caller frees with LocalFree. */
typedef struct {
    int service_type;
    unsigned int port;
    char *host, *resource, *parameters, *user, *password;
} HTTPURL;

static char *put(char **at, const char *s, size_t n)
{
    char *p = *at;
    memcpy(p, s, n);
    p[n] = 0;
    *at += n + 1;
    return p;
}

int HttpParseUrl(const char *url, int flags, HTTPURL **out)
{
    const char *rest = strstr(url, "://"), *auth, *auth_end, *host, *host_end, *at, *colon = NULL, *user_end;
    const char *path, *query, *end;
    char *p;
    HTTPURL *u;
    long port = 0;
    int type;

    *out = NULL;
    if (!rest) return fail(INVALID_PARAMETER), 0;
    if (rest - url == 4 && strncasecmp(url, "http", 4) == 0) type = 1;
    else if (rest - url == 5 && strncasecmp(url, "https", 5) == 0) type = 2;
    else return fail(INVALID_PARAMETER), 0;

    auth = rest + 3;
    auth_end = auth + strcspn(auth, "/?#");
    end = auth_end + strcspn(auth_end, "#");
    path = auth_end;
    query = memchr(path, '?', end - path);

    host = auth;
    for (at = auth_end; at > auth; at--)
        if (at[-1] == '@') { host = at; break; }
    user_end = host > auth ? host - 1 : auth;   /* the '@' that ends user[:password] */
    colon = memchr(auth, ':', user_end - auth);

    if (*host == '[') {
        host_end = memchr(host, ']', auth_end - host);
        if (!host_end) return fail(INVALID_PARAMETER), 0;
        if (host_end + 1 < auth_end && host_end[1] != ':') return fail(INVALID_PARAMETER), 0;
        at = host_end + 1 < auth_end ? host_end + 1 : NULL;
        host++;
    } else {
        at = memchr(host, ':', auth_end - host);
        host_end = at ? at : auth_end;
    }
    if (host_end == host) return fail(INVALID_PARAMETER), 0;
    if (at) {
        const char *d;
        if (at + 1 == auth_end) return fail(INVALID_PARAMETER), 0;
        for (d = at + 1; d < auth_end; d++) {
            if (!isdigit((unsigned char)*d)) return fail(INVALID_PARAMETER), 0;
            port = port * 10 + (*d - '0');
            if (port > 65535) return fail(INVALID_PARAMETER), 0;
        }
    } else {
        port = type == 2 ? 443 : 80;
    }

    u = malloc(sizeof *u + strlen(url) + 8);
    p = (char *)(u + 1);
    u->service_type = type;
    u->port = (unsigned int)port;
    u->host = put(&p, host, host_end - host);
    u->resource = (query ? query : end) > path ? put(&p, path, (query ? query : end) - path) : put(&p, "/", 1);
    u->parameters = query && end > query + 1 ? put(&p, query + 1, end - query - 1) : NULL;
    u->user = u->password = NULL;
    if ((colon ? colon : user_end) > auth) u->user = put(&p, auth, (colon ? colon : user_end) - auth);
    if (colon) u->password = put(&p, colon + 1, user_end - colon - 1);
    *out = u;
    return 1;
}

int HttpCreateUrl(const HTTPURL *u, int flags, char *buf, unsigned int size)
{
    int secure = u->service_type == 2, n;
    const char *user = u->user ? u->user : "", *password = u->password ? u->password : "";
    const char *host = u->host ? u->host : "", *resource = u->resource ? u->resource : "";
    const char *params = u->parameters ? u->parameters : "";
    char port[16] = "";

    if (u->port && u->port != (secure ? 443u : 80u)) snprintf(port, sizeof port, ":%u", u->port);
    n = snprintf(buf, size, "%s://%s%s%s%s%s%s%s%s%s%s%s", secure ? "https" : "http",
                 user, *user && *password ? ":" : "", *user ? password : "", *user ? "@" : "",
                 strchr(host, ':') ? "[" : "", host, strchr(host, ':') ? "]" : "", port,
                 *resource == '/' ? "" : "/", resource, *params ? "?" : "");
    if (n >= 0 && (unsigned int)n < size) n += snprintf(buf + n, size - n, "%s", params);
    if (n < 0 || (unsigned int)n >= size) return fail(INVALID_PARAMETER);
    return n;
}

/* Addresses: family 1 is IPv4 (4 bytes), 2 is IPv6 (16 bytes), in network order. A family
 * argument of 2 prefers IPv6 in look-ups. */
typedef struct { int family; unsigned char addr[16]; } INTERNET_ADDRESS;

int HttpGetAddress(const char *text, int family, INTERNET_ADDRESS *a)
{
    memset(a, 0, sizeof *a);
    if (inet_pton(AF_INET, text, a->addr) == 1) { a->family = 1; return 0; }
    if (inet_pton(AF_INET6, text, a->addr) == 1) { a->family = 2; return 0; }
    return fail(INVALID_HOST_ADDRESS);
}

int HttpFormatAddress(const INTERNET_ADDRESS *a, char *buf, int size)
{
    char text[INET6_ADDRSTRLEN];
    if (a->family != 1 && a->family != 2) {
        if (size > 0) buf[0] = 0;
        return fail(INVALID_HOST_ADDRESS);
    }
    inet_ntop(a->family == 2 ? AF_INET6 : AF_INET, a->addr, text, sizeof text);
    return copy_out(buf, size, text);
}

int HttpGetHostAddress(const char *name, int family, INTERNET_ADDRESS *a)
{
    struct addrinfo hints, *res = NULL;
    memset(&hints, 0, sizeof hints);
    hints.ai_family = family == 2 ? AF_INET6 : AF_INET;
    if (getaddrinfo(name, NULL, &hints, &res) != 0) {
        hints.ai_family = AF_UNSPEC;
        if (getaddrinfo(name, NULL, &hints, &res) != 0) return fail(HOSTNAME_NOT_FOUND);
    }
    memset(a, 0, sizeof *a);
    if (res->ai_family == AF_INET6) {
        a->family = 2;
        memcpy(a->addr, &((struct sockaddr_in6 *)res->ai_addr)->sin6_addr, 16);
    } else {
        a->family = 1;
        memcpy(a->addr, &((struct sockaddr_in *)res->ai_addr)->sin_addr, 4);
    }
    freeaddrinfo(res);
    return 0;
}

int HttpGetHostName(const INTERNET_ADDRESS *a, char *buf, int size)
{
    struct sockaddr_in sin;
    struct sockaddr_in6 sin6;
    struct sockaddr *sa;
    socklen_t len;
    char name[NI_MAXHOST];

    if (size > 0) buf[0] = 0;
    if (a->family == 2) {
        memset(&sin6, 0, sizeof sin6);
        sin6.sin6_family = AF_INET6;
        memcpy(&sin6.sin6_addr, a->addr, 16);
        sa = (struct sockaddr *)&sin6; len = sizeof sin6;
    } else {
        memset(&sin, 0, sizeof sin);
        sin.sin_family = AF_INET;
        memcpy(&sin.sin_addr, a->addr, 4);
        sa = (struct sockaddr *)&sin; len = sizeof sin;
    }
    if (getnameinfo(sa, len, name, sizeof name, NULL, 0, NI_NAMEREQD) != 0) return fail(HOSTNAME_NOT_RESOLVED);
    return copy_out(buf, size, name);
}

int HttpGetLocalName(char *buf, int size)
{
    char name[256];
    if (gethostname(name, sizeof name) != 0) return fail(HOSTNAME_NOT_RESOLVED);
    name[sizeof name - 1] = 0;
    return copy_out(buf, size, name);
}

/* Services: a port number, or a TCP service name from the system's services database. */
int HttpGetServicePort(const char *name)
{
    struct servent *s;
    const char *d;
    long port = 0;

    if (name && *name && strlen(name) <= 5) {
        for (d = name; isdigit((unsigned char)*d); d++) port = port * 10 + (*d - '0');
        if (!*d && port <= 65535) return (int)port;
    }
    s = name && *name ? getservbyname(name, "tcp") : NULL;
    if (!s) return fail(INVALID_SERVICE_NAME);
    return ntohs((unsigned short)s->s_port);
}

int HttpGetServiceName(int port, char *buf, int size)
{
    struct servent *s = getservbyport(htons((unsigned short)port), "tcp");
    if (size > 0) buf[0] = 0;
    if (!s) return fail(INVALID_SERVICE_NAME);
    return copy_out(buf, size, s->s_name);
}
