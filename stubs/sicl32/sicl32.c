/*
 * Stand-in for the vendor's SICL driver library (sicl32.dll), which no machine here has.
 * It simulates the interfaces gpib0, usb0 and lan and the instruments on them, and exports
 * only the calls that SiclMarshaling makes, with its signatures and codes.
 *
 * The devices present are the SICL addresses listed in the environment variable SICL_DEVICES,
 * separated by ';' (for example "gpib0,17;usb0[0x0957::0x1234::MY01::0];lan[localhost]:inst0").
 * A present device is a loopback: what is written to it is queued as its reply.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define I_ERR_NOERROR 0
#define I_ERR_BADID 1
#define I_ERR_BADADDR 2
#define I_ERR_NOTSUPP 3
#define I_ERR_NOMEM 4
#define I_ERR_INVLU 5
#define I_ERR_TIMEOUT 15
#define I_TERM_MAXCNT 1
#define I_TERM_CHR 2
#define I_TERM_END 4

#define STB_MAV 0x10
#define STB_RQS 0x40
#define MAX_SESSIONS 1024

typedef void (*srq_handler)(void);

/* Laid out exactly as SiclMarshaling.lu_info. */
struct lu_info {
	int logical_unit;
	char symname[32];
	char cardname[32];
	int filler;
	int intftype;
	int location;
	int busaddr;
	void *hwarg[16];
	char visaname[32];
	int flags;
	int filler2[3];
};

struct interface {
	const char *name;
	const char *visaname;
	const char *cardname;
	int logical_unit;
};

static const struct interface interfaces[] = {
	{ "gpib0", "GPIB0", "Simulated GPIB card", 7 },
	{ "usb0", "USB0", "Simulated USB-488 card", 2 },
	{ "lan", "TCPIP0", "Simulated LAN client", 30 },
};
#define INTERFACE_COUNT ((int) (sizeof(interfaces) / sizeof(interfaces[0])))

struct device {
	char *address;
	int present;
	int srq;
	unsigned char *reply;
	unsigned int replylen;
	struct device *next;
};

struct session {
	int used;
	int interface;
	struct device *device; /* NULL for an interface session */
	int timeout;
	srq_handler handler;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct session sessions[MAX_SESSIONS];
static struct device *devices;
static __thread int last_error;

static int fail(int code)
{
	last_error = code;
	return code;
}

/* Takes the lock and finds the session of an id; *err tells why there is none. */
static struct session *begin(int id, int *err)
{
	pthread_mutex_lock(&lock);
	*err = id < 1 || id > MAX_SESSIONS || !sessions[id - 1].used ? I_ERR_BADID : I_ERR_NOERROR;
	return *err ? NULL : &sessions[id - 1];
}

/* Like begin, for the calls that need a device session. */
static struct session *begin_device(int id, int *err)
{
	struct session *s = begin(id, err);
	if (s != NULL && s->device == NULL)
		*err = I_ERR_NOTSUPP;
	return *err ? NULL : s;
}

/* Releases the lock and returns the error, which igeterrno then reports. */
static int end(int err)
{
	pthread_mutex_unlock(&lock);
	return err ? fail(err) : err;
}

static int listed(const char *address)
{
	const char *list = getenv("SICL_DEVICES");
	size_t len = strlen(address);
	while (list != NULL && *list) {
		const char *end = strchr(list, ';');
		size_t n = end ? (size_t) (end - list) : strlen(list);
		if (n == len && strncasecmp(list, address, len) == 0)
			return 1;
		list = end ? end + 1 : NULL;
	}
	return 0;
}

/* The state of the device at an address, made on first use; call with the lock held. */
static struct device *device_at(const char *address)
{
	struct device *d;
	for (d = devices; d != NULL; d = d->next)
		if (strcasecmp(d->address, address) == 0)
			return d;
	d = calloc(1, sizeof(*d));
	if (d == NULL || (d->address = strdup(address)) == NULL) {
		free(d);
		return NULL;
	}
	d->present = listed(address);
	d->next = devices;
	devices = d;
	return d;
}

int iopen(const char *addr)
{
	int i, id, intf = -1, err = I_ERR_NOERROR;
	size_t n;
	struct device *d = NULL;
	for (i = 0; i < INTERFACE_COUNT; i++) {
		/* The interface's name alone (strchr also finds the closing NUL), or followed by ',' or '['. */
		n = strlen(interfaces[i].name);
		if (strncasecmp(addr, interfaces[i].name, n) == 0 && strchr(",[", addr[n]) != NULL) {
			intf = i;
			break;
		}
	}
	if (intf < 0)
		return fail(I_ERR_BADADDR), 0;
	pthread_mutex_lock(&lock);
	for (id = 1; id <= MAX_SESSIONS && sessions[id - 1].used; id++)
		;
	if (id > MAX_SESSIONS || (addr[n] != '\0' && (d = device_at(addr)) == NULL))
		err = I_ERR_NOMEM;
	else
		sessions[id - 1] = (struct session) { 1, intf, d, 10000, NULL };
	return end(err) ? 0 : id;
}

int iclose(int id)
{
	int err;
	struct session *s = begin(id, &err);
	if (s != NULL)
		s->used = 0;
	return end(err);
}

int iwrite(int id, const unsigned char *buf, unsigned int datalen, int endi, unsigned int *actualcnt)
{
	int i, err, count = 0;
	srq_handler handlers[MAX_SESSIONS];
	unsigned char *reply = NULL;
	struct session *s = begin_device(id, &err);
	(void) endi;
	*actualcnt = 0;
	if (s != NULL && !s->device->present)
		err = I_ERR_TIMEOUT;
	else if (s != NULL && (reply = realloc(s->device->reply, s->device->replylen + datalen + 1)) == NULL)
		err = I_ERR_NOMEM;
	if (!err) {
		memcpy(reply + s->device->replylen, buf, datalen);
		s->device->reply = reply;
		s->device->replylen += datalen;
		*actualcnt = datalen;
		for (i = 0; i < MAX_SESSIONS; i++)
			if (sessions[i].used && sessions[i].device == s->device && sessions[i].handler != NULL)
				handlers[count++] = sessions[i].handler;
		s->device->srq = s->device->srq || count > 0;
	}
	err = end(err);
	/* The handlers read the status byte, so they run after the lock is released. */
	for (i = 0; i < count; i++)
		handlers[i]();
	return err;
}

int iread(int id, unsigned char *buf, unsigned int bufsize, int *reason, unsigned int *actualcnt)
{
	int err;
	unsigned int n = 0;
	struct session *s = begin_device(id, &err);
	struct device *d = s != NULL ? s->device : NULL;
	*reason = 0;
	if (d != NULL && d->replylen == 0)
		err = I_ERR_TIMEOUT;
	if (!err) {
		n = bufsize < d->replylen ? bufsize : d->replylen;
		memcpy(buf, d->reply, n);
		memmove(d->reply, d->reply + n, d->replylen - n);
		d->replylen -= n;
		*reason = d->replylen == 0 ? I_TERM_END : I_TERM_MAXCNT;
	}
	*actualcnt = n;
	return end(err);
}

/* Formatted I/O: the loopback device takes and gives the bytes as they are. */
int ifwrite(int id, const unsigned char *buf, unsigned int datalen, int endi, unsigned int *actualcnt)
{
	return iwrite(id, buf, datalen, endi, actualcnt);
}

int ifread(int id, unsigned char *buf, unsigned int bufsize, int *reason, unsigned int *actualcnt)
{
	return iread(id, buf, bufsize, reason, actualcnt);
}

int ireadstb(int id, unsigned char *stb)
{
	int err;
	struct session *s = begin_device(id, &err);
	if (s != NULL && !s->device->present)
		err = I_ERR_TIMEOUT;
	if (!err) {
		*stb = (s->device->replylen > 0 ? STB_MAV : 0) | (s->device->srq ? STB_RQS : 0);
		s->device->srq = 0;
	}
	return end(err);
}

int iclear(int id)
{
	int err;
	struct session *s = begin_device(id, &err);
	if (s != NULL)
		s->device->replylen = 0;
	return end(err);
}

int iremote(int id)
{
	int err;
	begin_device(id, &err);
	return end(err);
}

/* The calls that change nothing on the simulated bus: 0 on an open session. */
static int open_session(int id)
{
	int err;
	begin(id, &err);
	return end(err);
}

int ilocal(int id)
{
	return open_session(id);
}

int itrigger(int id)
{
	return open_session(id);
}

int igpibllo(int id)
{
	return open_session(id);
}

int isetbuf(int id, int mask, int size)
{
	(void) mask;
	(void) size;
	return open_session(id);
}

int itermchr(int id, int tchr)
{
	(void) tchr;
	return open_session(id);
}

/* A new interface session on the interface of the given session. */
int igetintfsess(int id)
{
	int err;
	struct session *s = begin(id, &err);
	int intf = s != NULL ? s->interface : 0;
	return end(err) ? 0 : iopen(interfaces[intf].name);
}

int itimeout(int id, int tval)
{
	int err;
	struct session *s = begin(id, &err);
	if (s != NULL)
		s->timeout = tval;
	return end(err);
}

int igettimeout(int id, int *tval)
{
	int err;
	struct session *s = begin(id, &err);
	if (s != NULL)
		*tval = s->timeout;
	return end(err);
}

int ionsrq(int id, srq_handler proc)
{
	int err;
	struct session *s = begin(id, &err);
	if (s != NULL)
		s->handler = proc;
	return end(err);
}

int igetlu(int id, int *lu)
{
	int err;
	struct session *s = begin(id, &err);
	if (s != NULL)
		*lu = interfaces[s->interface].logical_unit;
	return end(err);
}

int igetluinfo(int lu, struct lu_info *info)
{
	int i;
	for (i = 0; i < INTERFACE_COUNT; i++) {
		if (interfaces[i].logical_unit == lu) {
			memset(info, 0, sizeof(*info));
			info->logical_unit = lu;
			strncpy(info->symname, interfaces[i].name, sizeof(info->symname) - 1);
			strncpy(info->cardname, interfaces[i].cardname, sizeof(info->cardname) - 1);
			strncpy(info->visaname, interfaces[i].visaname, sizeof(info->visaname) - 1);
			return I_ERR_NOERROR;
		}
	}
	return fail(I_ERR_INVLU);
}

int igeterrno(void)
{
	return last_error;
}

const char *igeterrstr(int code)
{
	switch (code) {
	case I_ERR_NOERROR: return "No error";
	case I_ERR_BADID: return "Invalid session id";
	case I_ERR_BADADDR: return "Bad address";
	case I_ERR_NOTSUPP: return "Operation not supported on an interface session";
	case I_ERR_NOMEM: return "Out of sessions or memory";
	case I_ERR_INVLU: return "Invalid logical unit";
	case I_ERR_TIMEOUT: return "Timeout occurred";
	default: return "Unknown error";
	}
}
