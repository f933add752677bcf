/* Replacement for the terminal vendor's native library NepPosDLL32 (Windows only), built by 001's project
 * with gcc into NepPosDLL32.dll (a shared object under the library's own name) and loaded through the
 * plugin's DllImport resolver. It keeps the library's model: InitNepLib opens the link to the terminal
 * (one at a time; a second waits until the first is closed), a message is a handle holding a list of named
 * fields (a repeatable field appears once per value), SendNepMessage hands a message to the terminal and
 * ReceiveNepMessage waits up to its timeout for the terminal's next message.
 *
 * It answers as a plain terminal would, computed from the request:
 * - Login (PosRequest): a token for the day when MERCHANT_CODE is a code (letters, digits, '_' or '-'),
 *   else refused.
 * - Debit by card (MEAN_OF_PAYMENT Carte): a display "present card" needing no ack; from 100.00 up the
 *   card offers two applications, asked as a menu (CB / VISA) whose answer is the scheme; declined when
 *   AMOUNT (minor units) ends in 51; cardholder verification by PIN above 50.00, none up to it.
 * - Debit by QR (MEAN_OF_PAYMENT Scan): with WALLET_DATA a display that must be acknowledged; without it
 *   an entry asking for the code (6 to 20 characters), which then stands for the wallet data.
 * - Refund: a question asking to confirm (OUI / NON).
 * - Reversal: cancels the approved transaction named by REF_MERCHANT_TRS_ID, once.
 * - LastTransaction: repeats the last Debit/Refund/Reversal answer that the terminal served (not an error).
 * A prompt is an EftRequest (PosDisplay / PosQuestion / PosMenu / PosEntry); the POS answers it with an
 * EftResponse (GLOBAL_STATUS 1 and INPUT_TEXT, anything else aborts). GLOBAL_STATUS of the PosResponse:
 * 1 success, 2 refused, 3 aborted, 4 error (unknown or missing token, unknown request). */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <errno.h>

#define MAX_FIELDS 128
#define MAX_HANDLES 256
#define MAX_QUEUE 8
#define LINK_WAIT_MS 5000

typedef struct { int n; char *name[MAX_FIELDS]; char *value[MAX_FIELDS]; } msg_t;
typedef struct { char id[64]; long amount; int reversed; } txn_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;

/* Message handles are numbers, never reused, so a handle freed by the POS cannot come back to life. */
static struct { long id; msg_t *m; } handles[MAX_HANDLES];
static long next_handle = 0;

static int link_open = 0;
static msg_t outbox[MAX_QUEUE]; static int out_head = 0, out_n = 0;

/* The transaction waiting for the POS's answer to a prompt: 0 none, 'D' a display ack, 'A' an answer. */
static int awaiting = 0;
static msg_t current; /* the PosRequest being served */

static msg_t last_answer; static int has_last = 0;
static char tokens[32][64]; static int tokens_n = 0;
static txn_t journal[256]; static int journal_n = 0;
static long message_id = 0, authorization = 0;

static void msg_clear(msg_t *m) { for (int i = 0; i < m->n; i++) { free(m->name[i]); free(m->value[i]); } m->n = 0; }
static void msg_add(msg_t *m, const char *name, const char *value) {
    if (m->n >= MAX_FIELDS || !name || !value) return;
    m->name[m->n] = strdup(name); m->value[m->n] = strdup(value); m->n++;
}
static const char *msg_get(const msg_t *m, const char *name) {
    for (int i = 0; i < m->n; i++) if (strcmp(m->name[i], name) == 0) return m->value[i];
    return NULL;
}
static void msg_copy(msg_t *to, const msg_t *from) { msg_clear(to); for (int i = 0; i < from->n; i++) msg_add(to, from->name[i], from->value[i]); }
static int is(const char *a, const char *b) { return a && strcmp(a, b) == 0; }

static msg_t *find(void *handle) {
    long id = (long)handle;
    for (int i = 0; i < MAX_HANDLES; i++) if (handles[i].m && handles[i].id == id) return handles[i].m;
    return NULL;
}

static void deadline(struct timespec *ts, unsigned int ms) {
    clock_gettime(CLOCK_REALTIME, ts);
    ts->tv_sec += ms / 1000; ts->tv_nsec += (long)(ms % 1000) * 1000000L;
    if (ts->tv_nsec >= 1000000000L) { ts->tv_sec++; ts->tv_nsec -= 1000000000L; }
}

static msg_t *queue_new(void) {
    if (out_n >= MAX_QUEUE) return NULL;
    msg_t *m = &outbox[(out_head + out_n++) % MAX_QUEUE];
    msg_clear(m);
    return m;
}
static void queue_reset(void) { while (out_n > 0) { msg_clear(&outbox[out_head]); out_head = (out_head + 1) % MAX_QUEUE; out_n--; } }

static void stamp(msg_t *m, const char *name, const char *type) {
    char buf[32]; time_t now = time(NULL);
    msg_add(m, "MESSAGE_NAME", name); msg_add(m, "MESSAGE_TYPE", type);
    snprintf(buf, sizeof buf, "%ld", ++message_id); msg_add(m, "MESSAGE_ID", buf);
    strftime(buf, sizeof buf, "%Y%m%d%H%M%S", localtime(&now)); msg_add(m, "LOCAL_TIMESTAMP", buf);
}

static long amount_of(const msg_t *req) { const char *a = msg_get(req, "AMOUNT"); return a ? atol(a) : 0; }
static const char *alpha_of(const msg_t *req) { const char *a = msg_get(req, "CURRENCY_ALPHA"); return a ? a : "EUR"; }

static void prompt(const char *type, const char *text, const char *no_ack) {
    msg_t *p = queue_new(); if (!p) return;
    stamp(p, "EftRequest", type);
    msg_add(p, "TEXT", text);
    if (no_ack) msg_add(p, "NO_ACK", no_ack);
    if (!is(type, "PosDisplay")) { msg_add(p, "TIMEOUT", "30000"); msg_add(p, "AUTH_TIMEOUT", "0"); }
}

static void receipt(msg_t *m, const char *field, const char *who, const char *type, const char *scheme, const char *pan, long amount, const char *alpha, const char *status) {
    char t[512];
    snprintf(t, sizeof t, "%s\n%s\n%s %s\nMONTANT %ld.%02ld %s\n%s", who, type, scheme, pan, amount / 100, amount % 100, alpha, status);
    msg_add(m, field, t);
}

static int token_known(const char *tk) {
    for (int i = 0; tk && i < tokens_n; i++) if (strcmp(tokens[i], tk) == 0) return 1;
    return 0;
}

/* The PosResponse that ends the current transaction. status: 1, 2, 3 or 4; scheme and code may be NULL. */
static void finish(const char *status, const char *scheme, const char *code) {
    const char *type = msg_get(&current, "MESSAGE_TYPE"), *trs = msg_get(&current, "MERCHANT_TRS_ID");
    const char *alpha = alpha_of(&current);
    int scan = is(msg_get(&current, "MEAN_OF_PAYMENT"), "Scan");
    long amount = amount_of(&current);
    char buf[64], pan[64];
    if (is(type, "Reversal")) {
        for (int i = journal_n - 1; i >= 0; i--) if (is(msg_get(&current, "REF_MERCHANT_TRS_ID"), journal[i].id)) { amount = journal[i].amount; break; }
    }
    if (scan) { size_t n = code ? strlen(code) : 0; snprintf(pan, sizeof pan, "XXXX%s", n >= 4 ? code + n - 4 : (code ? code : "")); }
    else snprintf(pan, sizeof pan, "497010XXXXXX0014");
    if (!scheme) scheme = scan ? "QR" : "VISA";

    msg_t *r = queue_new(); if (!r) return;
    stamp(r, "PosResponse", type);
    msg_add(r, "GLOBAL_STATUS", status);
    if (trs) msg_add(r, "MERCHANT_TRS_ID", trs);
    msg_add(r, "CURRENCY_ALPHA", alpha);
    snprintf(buf, sizeof buf, "%ld", amount); msg_add(r, "POS_FINAL_AMOUNT", buf);
    if (is(status, "1") || is(status, "2")) {
        msg_add(r, "MASKED_ACCOUNT_IDENTIFIER", pan);
        msg_add(r, "SCHEME", scheme);
        msg_add(r, "ENTRY_MODE", (is(type, "Debit") && !scan && amount > 5000) ? "1" : "7");
        if (is(status, "1")) { snprintf(buf, sizeof buf, "%06ld", ++authorization); msg_add(r, "AUTHORIZATION_NUMBER", buf); }
        receipt(r, "HOLDER_TICKET", "TICKET CLIENT", type, scheme, pan, amount, alpha, is(status, "1") ? "ACCEPTE" : "REFUSE");
        receipt(r, "MERCHANT_TICKET", "TICKET COMMERCANT", type, scheme, pan, amount, alpha, is(status, "1") ? "ACCEPTE" : "REFUSE");
    }
    if (is(status, "1") && !is(type, "Reversal") && trs && journal_n < 256) {
        snprintf(journal[journal_n].id, sizeof journal[journal_n].id, "%s", trs);
        journal[journal_n].amount = amount; journal[journal_n].reversed = 0; journal_n++;
    }
    if (!is(status, "4")) { msg_copy(&last_answer, r); has_last = 1; }
    awaiting = 0;
}

static void serve_request(const msg_t *req) {
    const char *type = msg_get(req, "MESSAGE_TYPE");
    char text[160];
    queue_reset(); awaiting = 0;
    msg_copy(&current, req);
    if (is(type, "Login")) {
        msg_t *r = queue_new();
        stamp(r, "PosResponse", "Login");
        const char *merchant = msg_get(req, "MERCHANT_CODE");
        if (merchant && *merchant && strspn(merchant, "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789_-") == strlen(merchant)) {
            time_t now = time(NULL); char day[16];
            strftime(day, sizeof day, "%Y%m%d", localtime(&now));
            snprintf(tokens[tokens_n % 32], 64, "TK%s%04ld%.40s", day, message_id, merchant);
            msg_add(r, "GLOBAL_STATUS", "1"); msg_add(r, "TOKEN", tokens[tokens_n % 32]);
            msg_add(r, "TERMINAL_SN", "NEP-0001");
            tokens_n++;
        } else msg_add(r, "GLOBAL_STATUS", "2");
        return;
    }
    if (is(type, "LastTransaction")) {
        msg_t *r = queue_new();
        if (has_last) msg_copy(r, &last_answer); else { stamp(r, "PosResponse", type); msg_add(r, "GLOBAL_STATUS", "4"); }
        return;
    }
    if (!(is(type, "Debit") || is(type, "Refund") || is(type, "Reversal")) || !token_known(msg_get(req, "TOKEN"))) {
        finish("4", NULL, NULL);
        return;
    }
    long amount = amount_of(req);
    const char *alpha = alpha_of(req);
    if (is(type, "Reversal")) {
        txn_t *t = NULL;
        for (int i = journal_n - 1; i >= 0; i--) if (is(msg_get(req, "REF_MERCHANT_TRS_ID"), journal[i].id)) { t = &journal[i]; break; }
        if (t && !t->reversed) { t->reversed = 1; finish("1", NULL, NULL); } else finish("2", NULL, NULL);
        return;
    }
    if (amount <= 0) { finish("2", NULL, NULL); return; }
    if (is(type, "Refund")) {
        snprintf(text, sizeof text, "CONFIRMER REMBOURSEMENT %ld.%02ld %s ?", amount / 100, amount % 100, alpha);
        prompt("PosQuestion", text, NULL);
        msg_t *p = &outbox[(out_head + out_n - 1) % MAX_QUEUE];
        msg_add(p, "INPUT_TEXT", "OUI"); msg_add(p, "INPUT_TEXT", "NON");
        awaiting = 'A';
        return;
    }
    if (is(msg_get(req, "MEAN_OF_PAYMENT"), "Scan")) {
        const char *wallet = msg_get(req, "WALLET_DATA");
        if (wallet && *wallet) {
            snprintf(text, sizeof text, "%ld.%02ld %s\nLECTURE QR CODE", amount / 100, amount % 100, alpha);
            prompt("PosDisplay", text, "0");
            awaiting = 'D';
        } else {
            prompt("PosEntry", "SAISIR CODE QR", NULL);
            msg_t *p = &outbox[(out_head + out_n - 1) % MAX_QUEUE];
            msg_add(p, "MIN_LENGTH", "6"); msg_add(p, "MAX_LENGTH", "20");
            awaiting = 'A';
        }
        return;
    }
    snprintf(text, sizeof text, "%ld.%02ld %s\nPRESENTEZ CARTE", amount / 100, amount % 100, alpha);
    prompt("PosDisplay", text, "1");
    if (amount >= 10000) {
        prompt("PosMenu", "CHOIX APPLICATION", NULL);
        msg_t *p = &outbox[(out_head + out_n - 1) % MAX_QUEUE];
        msg_add(p, "INPUT_TEXT", "CB"); msg_add(p, "INPUT_TEXT", "VISA");
        awaiting = 'A';
        return;
    }
    finish(amount % 100 == 51 ? "2" : "1", NULL, NULL);
}

/* The POS's EftResponse to the prompt the terminal waits on. */
static int serve_answer(const msg_t *ans) {
    const char *type = msg_get(&current, "MESSAGE_TYPE");
    const char *status = msg_get(ans, "GLOBAL_STATUS"), *input = msg_get(ans, "INPUT_TEXT");
    int answered = is(status, "1");
    long amount = amount_of(&current);
    if (awaiting == 0) return -1;
    if (awaiting == 'D') { finish(answered ? "1" : "3", NULL, msg_get(&current, "WALLET_DATA")); return 1; }
    if (!answered || !input || !*input) { finish("3", NULL, NULL); return 1; }
    if (is(type, "Refund")) { finish(is(input, "OUI") ? "1" : "3", NULL, NULL); return 1; }
    if (is(msg_get(&current, "MEAN_OF_PAYMENT"), "Scan")) {
        size_t n = strlen(input);
        finish(n >= 6 && n <= 20 ? "1" : "3", NULL, input);
        return 1;
    }
    if (is(input, "CB") || is(input, "VISA")) finish(amount % 100 == 51 ? "2" : "1", input, NULL);
    else finish("3", NULL, NULL);
    return 1;
}

int InitNepLib(const char *address) {
    struct timespec ts; int rc = 0;
    if (!address || !*address) return 0;
    deadline(&ts, LINK_WAIT_MS);
    pthread_mutex_lock(&lock);
    while (link_open && rc != ETIMEDOUT) rc = pthread_cond_timedwait(&changed, &lock, &ts);
    int ok = !link_open;
    if (ok) { link_open = 1; queue_reset(); awaiting = 0; }
    pthread_mutex_unlock(&lock);
    return ok ? 1 : 0;
}
int CloseNepLib(void) {
    pthread_mutex_lock(&lock);
    int was = link_open;
    link_open = 0; queue_reset(); awaiting = 0;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return was ? 1 : 0;
}
int setLogPath(const char *path) { return 1; }
int setLogLevel(int level) { return level >= 0 ? 1 : 0; }
int setLogFileSize(unsigned int size) { return 1; }
int setLogFileCount(unsigned int count) { return 1; }

void *CreateNepMessage(void) {
    void *handle = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++) if (!handles[i].m) {
        handles[i].m = calloc(1, sizeof(msg_t)); handles[i].id = ++next_handle; handle = (void *)handles[i].id; break;
    }
    pthread_mutex_unlock(&lock);
    return handle;
}
int FreeNepMessage(void *handle) {
    int ok = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++) if (handles[i].m && handles[i].id == (long)handle) {
        msg_clear(handles[i].m); free(handles[i].m); handles[i].m = NULL; ok = 1; break;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}
int SetNepField(void *handle, const char *name, const char *value) {
    pthread_mutex_lock(&lock);
    msg_t *m = find(handle);
    if (m && name && value) msg_add(m, name, value);
    pthread_mutex_unlock(&lock);
    return m && name && value ? 1 : 0;
}
const char *GetNepField(void *handle, const char *name) {
    pthread_mutex_lock(&lock);
    msg_t *m = find(handle);
    const char *v = m && name ? msg_get(m, name) : NULL;
    pthread_mutex_unlock(&lock);
    return v;
}
const char *GetRepeatableNepField(void *handle, const char *name, int index) {
    const char *v = NULL; int k = 0;
    pthread_mutex_lock(&lock);
    msg_t *m = find(handle);
    for (int i = 0; m && name && i < m->n; i++) if (strcmp(m->name[i], name) == 0 && k++ == index) { v = m->value[i]; break; }
    pthread_mutex_unlock(&lock);
    return v;
}
/* The index-th distinct field name. */
const char *GetNepFieldNameAt(void *handle, int index) {
    const char *v = NULL; int k = 0;
    pthread_mutex_lock(&lock);
    msg_t *m = find(handle);
    for (int i = 0; m && i < m->n && !v; i++) {
        int seen = 0;
        for (int j = 0; j < i; j++) if (strcmp(m->name[j], m->name[i]) == 0) { seen = 1; break; }
        if (!seen && k++ == index) v = m->name[i];
    }
    pthread_mutex_unlock(&lock);
    return v;
}

int SendNepMessage(void *handle) {
    int rc = -1;
    pthread_mutex_lock(&lock);
    msg_t *m = find(handle);
    if (m && link_open) {
        const char *name = msg_get(m, "MESSAGE_NAME");
        if (is(name, "PosRequest") && msg_get(m, "MESSAGE_TYPE")) { serve_request(m); rc = 1; }
        else if (is(name, "EftResponse")) rc = serve_answer(m);
    }
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return rc;
}

/* 1 with the terminal's next message copied into the handle, 0 when none came within the timeout, -1 for
 * an unknown handle or a closed link. */
int ReceiveNepMessage(void *handle, unsigned int timeout_ms) {
    struct timespec ts; int rc = 0;
    deadline(&ts, timeout_ms);
    pthread_mutex_lock(&lock);
    while (find(handle) && link_open && out_n == 0 && rc != ETIMEDOUT) rc = pthread_cond_timedwait(&changed, &lock, &ts);
    msg_t *m = find(handle);
    int result;
    if (!m || !link_open) result = -1;
    else if (out_n == 0) result = 0;
    else { msg_copy(m, &outbox[out_head]); msg_clear(&outbox[out_head]); out_head = (out_head + 1) % MAX_QUEUE; out_n--; result = 1; }
    pthread_mutex_unlock(&lock);
    return result;
}
