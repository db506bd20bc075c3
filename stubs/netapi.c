/*
 * Stand-in for Windows' account API (Netapi32.dll and Advapi32.dll), built into libNetapi32.so and
 * libAdvapi32.so: only the calls that NetFunc makes, with the signatures that NetworkAPI declares.
 * Each computer is one text file named after it, in the folder that DOMAIN_WATCHER_COMPUTERS names,
 * with one line per account or membership:
 *   user:NAME:RID:FLAGS:PASSWORD
 *   group:NAME:RID
 *   member:GROUP:ACCOUNT        (a plain ACCOUNT is one of the computer's users, else DOMAIN\NAME)
 * Each call reads the file, and each change writes it back. Names compare case-insensitively.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define NAMELEN 128
#define MAXREC 512

#define ERROR_BAD_NETPATH 53
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_LEVEL 124
#define ERROR_NONE_MAPPED 1332
#define ERROR_MEMBER_NOT_IN_ALIAS 1377
#define ERROR_MEMBER_IN_ALIAS 1378
#define ERROR_NO_SUCH_MEMBER 1387
#define NERR_GroupNotFound 2220
#define NERR_UserNotFound 2221

typedef uint16_t wchar; /* Mono passes LPWStr strings as UTF-16 */

/* user: a = name, b = password; group: a = name; member: a = group, b = account */
struct rec { char kind; char a[NAMELEN], b[NAMELEN]; long rid, flags; };
struct pc { char path[1024], name[NAMELEN]; int n; struct rec r[MAXREC]; };

/* the level 1 user struct, laid out as NetworkAPI.USER_INFO_1 */
struct user_info_1 { wchar *name, *password; int32_t age, priv; wchar *home, *comment; int32_t flags; wchar *script; };

static void to_utf8(const wchar *w, char *out)
{
  char *end = out + NAMELEN - 4;
  for (; w && *w && out < end; w++) {
    if (*w < 0x80) *out++ = (char)*w;
    else if (*w < 0x800) { *out++ = 0xC0 | (*w >> 6); *out++ = 0x80 | (*w & 0x3F); }
    else { *out++ = 0xE0 | (*w >> 12); *out++ = 0x80 | ((*w >> 6) & 0x3F); *out++ = 0x80 | (*w & 0x3F); }
  }
  *out = 0;
}

/* Writes s as UTF-16 at *strings, moves *strings past it and returns where it stands. */
static wchar *put(char **strings, const char *s)
{
  wchar *w = (wchar *)*strings, *start = w;
  const unsigned char *u = (const unsigned char *)s;
  while (*u) {
    if (*u < 0x80) *w++ = *u++;
    else if (*u < 0xE0) { *w++ = ((u[0] & 0x1F) << 6) | (u[1] & 0x3F); u += 2; }
    else { *w++ = ((u[0] & 0x0F) << 12) | ((u[1] & 0x3F) << 6) | (u[2] & 0x3F); u += 3; }
  }
  *w++ = 0;
  *strings = (char *)w;
  return start;
}

/* One block for n structs of the given size and up to per strings each; NetApiBufferFree frees it. */
static char *block(int n, size_t size, int per, char **strings)
{
  char *b = calloc(1, n * size + n * per * 2 * NAMELEN + 1);
  *strings = b + n * size;
  return b;
}

/* Splits a line at ':' into n fields, the last taking the rest of the line. */
static void split(char *line, char **f, int n)
{
  line[strcspn(line, "\r\n")] = 0;
  for (int i = 0; i < n; i++) f[i] = line ? strsep(&line, i < n - 1 ? ":" : "") : "";
}

/* Reads the computer that server names (leading backslashes dropped); NULL when it has no file. */
static struct pc *open_pc(const char *server)
{
  const char *dir = getenv("DOMAIN_WATCHER_COMPUTERS");
  struct pc *p = calloc(1, sizeof *p);
  char line[3 * NAMELEN + 64], *f[5];
  while (server && *server == '\\') server++;
  snprintf(p->name, NAMELEN, "%s", server ? server : "");
  snprintf(p->path, sizeof p->path, "%s/%s", dir ? dir : ".", p->name);
  FILE *in = *p->name ? fopen(p->path, "r") : NULL;
  if (!in) { free(p); return NULL; }
  while (p->n < MAXREC && fgets(line, sizeof line, in)) {
    struct rec *r = &p->r[p->n];
    split(line, f, 5);
    r->kind = f[0][0];
    if (r->kind != 'u' && r->kind != 'g' && r->kind != 'm') continue;
    snprintf(r->a, NAMELEN, "%s", f[1]);
    snprintf(r->b, NAMELEN, "%s", r->kind == 'u' ? f[4] : f[2]);
    r->rid = atol(r->kind == 'm' ? "0" : f[2]);
    r->flags = r->kind == 'u' ? atol(f[3]) : 0;
    p->n++;
  }
  fclose(in);
  return p;
}

static struct pc *open_w(const wchar *server)
{
  char name[NAMELEN];
  to_utf8(server, name);
  return open_pc(name);
}

/* Frees the computer, first writing it back when save is set and rc is 0; returns rc. */
static int close_pc(struct pc *p, int rc, int save)
{
  FILE *out = rc == 0 && save ? fopen(p->path, "w") : NULL;
  for (int i = 0; out && i < p->n; i++) {
    struct rec *r = &p->r[i];
    if (r->kind == 'u') fprintf(out, "user:%s:%ld:%ld:%s\n", r->a, r->rid, r->flags, r->b);
    if (r->kind == 'g') fprintf(out, "group:%s:%ld\n", r->a, r->rid);
    if (r->kind == 'm') fprintf(out, "member:%s:%s\n", r->a, r->b);
  }
  if (out) fclose(out);
  free(p);
  return rc;
}

/* The record of that kind whose names match (b NULL: any); NULL when there is none. */
static struct rec *find(struct pc *p, char kind, const char *a, const char *b)
{
  for (int i = 0; i < p->n; i++)
    if (p->r[i].kind == kind && !strcasecmp(p->r[i].a, a) && (!b || !strcasecmp(p->r[i].b, b)))
      return &p->r[i];
  return NULL;
}

/* The account without this computer's name before it. */
static const char *own(struct pc *p, const char *account)
{
  size_t n = strlen(p->name);
  return !strncasecmp(account, p->name, n) && account[n] == '\\' ? account + n + 1 : account;
}

static void fill_user(struct user_info_1 *u, struct rec *r, char **strings)
{
  u->name = put(strings, r->a);
  u->priv = 1;
  u->flags = (int32_t)r->flags;
}

int NetUserEnum(const wchar *server, int level, int filter, void **buf, int prefmaxlen, int *read, int *total, int *resume)
{
  struct pc *p = open_w(server);
  char *strings;
  int n = 0;
  if (!p) return ERROR_BAD_NETPATH;
  if (level != 1) return close_pc(p, ERROR_INVALID_LEVEL, 0);
  struct user_info_1 *u = (struct user_info_1 *)block(p->n, sizeof *u, 1, &strings);
  for (int i = 0; i < p->n; i++)
    if (p->r[i].kind == 'u') fill_user(&u[n++], &p->r[i], &strings);
  *buf = u; *read = *total = n; *resume = 0;
  return close_pc(p, 0, 0);
}

int NetUserGetInfo(const wchar *server, const wchar *username, int level, void **buf)
{
  struct pc *p = open_w(server);
  char name[NAMELEN], *strings;
  struct rec *r;
  if (!p) return ERROR_BAD_NETPATH;
  to_utf8(username, name);
  if (!(r = find(p, 'u', name, NULL))) return close_pc(p, NERR_UserNotFound, 0);
  if (level != 1) return close_pc(p, ERROR_INVALID_LEVEL, 0);
  struct user_info_1 *u = (struct user_info_1 *)block(1, sizeof *u, 1, &strings);
  fill_user(u, r, &strings);
  *buf = u;
  return close_pc(p, 0, 0);
}

/* Level 0 renames the user, level 1 sets its password and flags, level 1008 its flags. */
int NetUserSetInfo(const wchar *server, const wchar *username, int level, void *buf, int error)
{
  struct pc *p = open_w(server);
  char name[NAMELEN], value[NAMELEN];
  struct rec *r;
  if (!p) return ERROR_BAD_NETPATH;
  to_utf8(username, name);
  if (!(r = find(p, 'u', name, NULL))) return close_pc(p, NERR_UserNotFound, 0);
  if (level == 0) {
    to_utf8(*(wchar **)buf, value);
    for (int i = 0; i < p->n; i++)
      if (p->r[i].kind == 'm' && !strcasecmp(p->r[i].b, r->a)) strcpy(p->r[i].b, value);
    strcpy(r->a, value);
  } else if (level == 1) {
    struct user_info_1 *u = buf;
    if (u->password) to_utf8(u->password, r->b);
    r->flags = u->flags;
  } else if (level == 1008) {
    r->flags = *(int32_t *)buf;
  } else {
    return close_pc(p, ERROR_INVALID_LEVEL, 0);
  }
  return close_pc(p, 0, 1);
}

int NetLocalGroupEnum(const wchar *server, int level, void **buf, int prefmaxlen, int *read, int *total, int *resume)
{
  struct pc *p = open_w(server);
  char *strings;
  int n = 0;
  if (!p) return ERROR_BAD_NETPATH;
  if (level != 0) return close_pc(p, ERROR_INVALID_LEVEL, 0);
  wchar **names = (wchar **)block(p->n, sizeof(wchar *), 1, &strings);
  for (int i = 0; i < p->n; i++)
    if (p->r[i].kind == 'g') names[n++] = put(&strings, p->r[i].a);
  *buf = names; *read = *total = n; *resume = 0;
  return close_pc(p, 0, 0);
}

/* Level 0 renames the group. */
int NetLocalGroupSetInfo(const wchar *server, const wchar *groupname, int level, void *buf, int error)
{
  struct pc *p = open_w(server);
  char name[NAMELEN], value[NAMELEN];
  struct rec *r;
  if (!p) return ERROR_BAD_NETPATH;
  to_utf8(groupname, name);
  if (!(r = find(p, 'g', name, NULL))) return close_pc(p, NERR_GroupNotFound, 0);
  if (level != 0) return close_pc(p, ERROR_INVALID_LEVEL, 0);
  to_utf8(*(wchar **)buf, value);
  for (int i = 0; i < p->n; i++)
    if (p->r[i].kind == 'm' && !strcasecmp(p->r[i].a, r->a)) strcpy(p->r[i].a, value);
  strcpy(r->a, value);
  return close_pc(p, 0, 1);
}

/* Level 3: the computer's own accounts as COMPUTER\name, the others as stored. */
int NetLocalGroupGetMembers(const wchar *server, const wchar *localgroupname, int level, void **buf, int prefmaxlen, int *read, int *total, int *resume)
{
  struct pc *p = open_w(server);
  char group[NAMELEN], qualified[2 * NAMELEN + 2], *strings;
  int n = 0;
  if (!p) return ERROR_BAD_NETPATH;
  to_utf8(localgroupname, group);
  if (!find(p, 'g', group, NULL)) return close_pc(p, NERR_GroupNotFound, 0);
  if (level != 3) return close_pc(p, ERROR_INVALID_LEVEL, 0);
  wchar **names = (wchar **)block(p->n, sizeof(wchar *), 2, &strings);
  for (int i = 0; i < p->n; i++) {
    struct rec *r = &p->r[i];
    if (r->kind != 'm' || strcasecmp(r->a, group)) continue;
    snprintf(qualified, sizeof qualified, "%s\\%s", p->name, r->b);
    names[n++] = put(&strings, strchr(r->b, '\\') ? r->b : qualified);
  }
  *buf = names; *read = *total = n; *resume = 0;
  return close_pc(p, 0, 0);
}

/* Level 3 members, plain or DOMAIN\NAME: adds them when add is set, else removes them. */
static int change_members(const wchar *server, const wchar *groupname, int level, wchar **members, int count, int add)
{
  struct pc *p = open_w(server);
  char group[NAMELEN], account[NAMELEN];
  struct rec *g, *m, *u;
  if (!p) return ERROR_BAD_NETPATH;
  to_utf8(groupname, group);
  if (!(g = find(p, 'g', group, NULL))) return close_pc(p, NERR_GroupNotFound, 0);
  if (level != 3) return close_pc(p, ERROR_INVALID_LEVEL, 0);
  for (int i = 0; i < count; i++) {
    to_utf8(members[i], account);
    const char *name = own(p, account);
    if (!strchr(name, '\\')) {
      if (!(u = find(p, 'u', name, NULL))) return close_pc(p, ERROR_NO_SUCH_MEMBER, 0);
      name = u->a;
    }
    m = find(p, 'm', g->a, name);
    if (add && m) return close_pc(p, ERROR_MEMBER_IN_ALIAS, 0);
    if (!add && !m) return close_pc(p, ERROR_MEMBER_NOT_IN_ALIAS, 0);
    if (add && p->n < MAXREC) {
      m = &p->r[p->n++];
      m->kind = 'm';
      strcpy(m->a, g->a);
      strcpy(m->b, name);
    }
    if (!add) memmove(m, m + 1, (char *)&p->r[--p->n] - (char *)m);
  }
  return close_pc(p, 0, 1);
}

int NetLocalGroupAddMembers(const wchar *servername, const wchar *groupname, int level, wchar **buf, int totalentries)
{
  return change_members(servername, groupname, level, buf, totalentries, 1);
}

int NetLocalGroupDelMembers(const wchar *servername, const wchar *groupname, int level, wchar **buf, int totalentries)
{
  return change_members(servername, groupname, level, buf, totalentries, 0);
}

int NetApiBufferFree(void *buffer)
{
  free(buffer);
  return 0;
}

/* Ansi strings (UTF-8 under Mono); the SID is S-1-5-21-RID. Returns 0 with errno set on failure. */
int LookupAccountName(const char *servername, const char *accountname, unsigned char *sid, int *sidsize, char *domainname, int *domainnamesize, int *siduse)
{
  struct pc *p = open_pc(servername);
  struct rec *r;
  if (!p) { errno = ERROR_BAD_NETPATH; return 0; }
  const char *name = own(p, accountname);
  if (!(r = find(p, 'u', name, NULL)) && !(r = find(p, 'g', name, NULL))) {
    close_pc(p, 0, 0);
    errno = ERROR_NONE_MAPPED;
    return 0;
  }
  int needed = (int)strlen(p->name);
  if (*sidsize < 16 || *domainnamesize <= needed) {
    *sidsize = 16;
    *domainnamesize = needed + 1;
    close_pc(p, 0, 0);
    errno = ERROR_INSUFFICIENT_BUFFER;
    return 0;
  }
  uint32_t sub[2] = { 21, (uint32_t)r->rid };
  unsigned char head[8] = { 1, 2, 0, 0, 0, 0, 0, 5 };
  memcpy(sid, head, 8);
  memcpy(sid + 8, sub, 8);
  *sidsize = 16;
  strcpy(domainname, p->name);
  *domainnamesize = needed;
  *siduse = r->kind == 'u' ? 1 : 4;
  close_pc(p, 0, 0);
  return 1;
}
