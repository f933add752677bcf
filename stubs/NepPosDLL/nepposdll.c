/* Replacement for the terminal vendor's native library NepPosDLL32 (Windows only), built by this folder's
 * project with gcc. It keeps the library's message model (a message is a list of named fields, repeatable
 * fields appear once per value) and answers as a plain terminal would: a PosRequest sent with
 * SendNepMessage is answered by the PosResponse that the next ReceiveNepMessage returns, computed from the
 * request: Login gives a token, Debit and Refund are approved (a Debit whose AMOUNT in minor units ends in
 * 51 is declined), Reversal cancels the terminal's transaction named by REF_MERCHANT_TRS_ID, and
 * LastTransaction repeats the last answer. Debit, Refund and Reversal need the login token. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAX_FIELDS 64
typedef struct { int n; char *name[MAX_FIELDS]; char *value[MAX_FIELDS]; } msg_t;
typedef struct { char id[64]; long amount; int reversed; } txn_t;

static msg_t pending; static int has_pending = 0;
static msg_t last_answer; static int has_last = 0;
static char token[64] = "";
static txn_t journal[256]; static int journal_n = 0;
static long message_id = 0;

static void msg_clear(msg_t *m) { for (int i = 0; i < m->n; i++) { free(m->name[i]); free(m->value[i]); } m->n = 0; }
static void msg_add(msg_t *m, const char *name, const char *value) {
    if (m->n >= MAX_FIELDS || !name || !value) return;
    m->name[m->n] = strdup(name); m->value[m->n] = strdup(value); m->n++;
}
static const char *msg_get(msg_t *m, const char *name) {
    for (int i = 0; i < m->n; i++) if (strcmp(m->name[i], name) == 0) return m->value[i];
    return NULL;
}
static void msg_copy(msg_t *to, msg_t *from) { msg_clear(to); for (int i = 0; i < from->n; i++) msg_add(to, from->name[i], from->value[i]); }

int InitNepLib(const char *address) { return address != NULL ? 1 : 0; }
int CloseNepLib(void) { return 1; }
int setLogPath(const char *path) { return 1; }
int setLogLevel(int level) { return 1; }
int setLogFileSize(unsigned int size) { return 1; }
int setLogFileCount(unsigned int count) { return 1; }

void *CreateNepMessage(void) { return calloc(1, sizeof(msg_t)); }
int FreeNepMessage(void *m) { if (!m) return 0; msg_clear((msg_t *)m); free(m); return 1; }
int SetNepField(void *m, const char *name, const char *value) { if (!m || !name || !value) return 0; msg_add((msg_t *)m, name, value); return 1; }
const char *GetNepField(void *m, const char *name) { return m ? msg_get((msg_t *)m, name) : NULL; }
const char *GetRepeatableNepField(void *m, const char *name, int index) {
    msg_t *x = (msg_t *)m; int k = 0;
    if (!x) return NULL;
    for (int i = 0; i < x->n; i++) if (strcmp(x->name[i], name) == 0 && k++ == index) return x->value[i];
    return NULL;
}
/* The index-th distinct field name. */
const char *GetNepFieldNameAt(void *m, int index) {
    msg_t *x = (msg_t *)m; int k = 0;
    if (!x) return NULL;
    for (int i = 0; i < x->n; i++) {
        int seen = 0;
        for (int j = 0; j < i; j++) if (strcmp(x->name[j], x->name[i]) == 0) { seen = 1; break; }
        if (!seen && k++ == index) return x->name[i];
    }
    return NULL;
}

static void receipt(char *out, size_t size, const char *who, const char *type, long amount, const char *alpha, const char *status) {
    snprintf(out, size, "%s\n%s\nVISA 497010XXXXXX0014\nMONTANT %ld.%02ld %s\n%s", who, type, amount / 100, amount % 100, alpha ? alpha : "EUR", status);
}

int SendNepMessage(void *m) {
    msg_t *req = (msg_t *)m; char buf[512], ticket[512], stamp[32];
    if (!req) return 0;
    const char *name = msg_get(req, "MESSAGE_NAME"), *type = msg_get(req, "MESSAGE_TYPE");
    if (!name || !type) return -1;
    if (strcmp(name, "EftResponse") == 0) return 1; /* an answer to a terminal prompt: nothing further */
    if (strcmp(name, "PosRequest") != 0) return -1;
    time_t now = time(NULL); strftime(stamp, sizeof stamp, "%Y%m%d%H%M%S", localtime(&now));
    msg_clear(&pending);
    msg_add(&pending, "MESSAGE_NAME", "PosResponse");
    msg_add(&pending, "MESSAGE_TYPE", type);
    snprintf(buf, sizeof buf, "%ld", ++message_id); msg_add(&pending, "MESSAGE_ID", buf);
    msg_add(&pending, "LOCAL_TIMESTAMP", stamp);
    if (strcmp(type, "Login") == 0) {
        const char *merchant = msg_get(req, "MERCHANT_CODE");
        if (merchant && *merchant) {
            snprintf(token, sizeof token, "TK%08lx%s", (unsigned long)now, merchant);
            msg_add(&pending, "GLOBAL_STATUS", "1"); msg_add(&pending, "TOKEN", token);
            msg_add(&pending, "TERMINAL_SN", "NEP-0001");
        } else msg_add(&pending, "GLOBAL_STATUS", "0");
    } else if (strcmp(type, "LastTransaction") == 0) {
        if (has_last) msg_copy(&pending, &last_answer); else msg_add(&pending, "GLOBAL_STATUS", "0");
    } else {
        const char *tk = msg_get(req, "TOKEN"), *amount_s = msg_get(req, "AMOUNT"), *trs = msg_get(req, "MERCHANT_TRS_ID");
        const char *alpha = msg_get(req, "CURRENCY_ALPHA");
        long amount = amount_s ? atol(amount_s) : 0; int ok = tk && *token && strcmp(tk, token) == 0;
        if (strcmp(type, "Reversal") == 0) {
            const char *ref = msg_get(req, "REF_MERCHANT_TRS_ID"); txn_t *t = NULL;
            for (int i = journal_n - 1; i >= 0 && ref; i--) if (strcmp(journal[i].id, ref) == 0) { t = &journal[i]; break; }
            ok = ok && t && !t->reversed;
            if (ok) { t->reversed = 1; amount = t->amount; }
        } else if (strcmp(type, "Debit") == 0 || strcmp(type, "Refund") == 0) {
            ok = ok && amount > 0 && !(strcmp(type, "Debit") == 0 && amount % 100 == 51);
            if (ok && trs && journal_n < 256) { snprintf(journal[journal_n].id, 64, "%s", trs); journal[journal_n].amount = amount; journal[journal_n].reversed = 0; journal_n++; }
        } else ok = 0;
        msg_add(&pending, "GLOBAL_STATUS", ok ? "1" : "0");
        if (trs) msg_add(&pending, "MERCHANT_TRS_ID", trs);
        snprintf(buf, sizeof buf, "%ld", amount); msg_add(&pending, "POS_FINAL_AMOUNT", buf);
        msg_add(&pending, "MASKED_ACCOUNT_IDENTIFIER", "497010XXXXXX0014");
        msg_add(&pending, "SCHEME", "VISA"); msg_add(&pending, "ENTRY_MODE", "1");
        receipt(ticket, sizeof ticket, "TICKET CLIENT", type, amount, alpha, ok ? "ACCEPTE" : "REFUSE"); msg_add(&pending, "HOLDER_TICKET", ticket);
        receipt(ticket, sizeof ticket, "TICKET COMMERCANT", type, amount, alpha, ok ? "ACCEPTE" : "REFUSE"); msg_add(&pending, "MERCHANT_TICKET", ticket);
        msg_copy(&last_answer, &pending); has_last = 1;
    }
    has_pending = 1;
    return 1;
}

/* 1 with the answer copied into m, 0 while there is none. */
int ReceiveNepMessage(void *m, unsigned int timeout_ms) {
    if (!m) return -1;
    if (!has_pending) return 0;
    msg_copy((msg_t *)m, &pending); has_pending = 0;
    return 1;
}
