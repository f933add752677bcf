/*
 * Replacement for the terminal vendor's native library posinf.dll that the UnionPay plugin (043)
 * calls through DllImport: its one export, bankall(request, response). The real library drives the
 * card/QR terminal and the host, which we can't have; this one answers as a plain terminal would,
 * computed from the 211-character fixed-width request:
 *   app(2: 00 card, 01 QR) posid(8) operid(8) type(2) amount(12, cents) origdate(8) origref(12)
 *   origdoc(6) lrc(3) qrinfo(50) umsorder(50) txnid(50)
 *   00 payment     approved ("00"), or declined ("51", status failed) when the amount ends in 51;
 *                  an amount of 0 is a message error ("Y6").
 *   02 refund      against the approved payment of that reference (origref), up to what is left
 *                  of it; "Y4" (original does not exist) when there is none, "25" beyond.
 *   01 void        the transaction of that trace number (origdoc), "Y4" when none or already voided.
 *   04 reprint     the last transaction again ("Y4" when none).
 *   10 get txn     the transaction of that transaction id (txnid) and application ("Y4" when none).
 *   06 settlement  totals of the application's open batch, which it closes ("00").
 * The reply is written into the caller's buffer at the terminal's fixed byte offsets, its message in
 * GB2312, and each result prints its receipt (32 merchant lines + 32 customer lines, or the
 * settlement report) into receipt.txt at the path the plugin reads (C:\MelveDex\gmc\receipt.txt;
 * on Linux that is one file name in the current folder).
 * Built by the plugin's project with gcc into libposinf.so.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAX_TXN 1024
#define RESPONSE_SIZE 800
#define RECEIPT_PATH "C:\\MelveDex\\gmc\\receipt.txt"

typedef struct {
    char app[3];
    char type[3];
    long amount;      /* cents */
    long refunded;
    int approved;
    int voided;
    int settled;
    char status;      /* 0 success, 2 voided, 3 refunded, 5 failed */
    char trace[7];
    char ref[13];
    char auth[7];
    char date[5];     /* MMdd */
    char time[7];     /* HHmmss */
    char txnid[51];
    char code[3];
} txn_t;

static txn_t txns[MAX_TXN];
static int txn_count;
static int trace_counter;
static int batch_no = 1;
static int last_index = -1;

static const char *MERCHANT = "898310048990001";
static const char *TERMINAL = "01234567";

/* GB2312 texts: 交易成功 (approved), 交易失败 (failed), 原交易不存在 (no original), 结算成功 (settled),
   报文错误 (message error), 金额超限 (amount too large). */
static const char MSG_OK[] = "\xBD\xBB\xD2\xD7\xB3\xC9\xB9\xA6";
static const char MSG_FAIL[] = "\xBD\xBB\xD2\xD7\xCA\xA7\xB0\xDC";
static const char MSG_NO_ORIG[] = "\xD4\xAD\xBD\xBB\xD2\xD7\xB2\xBB\xB4\xE6\xD4\xDA";
static const char MSG_SETTLED[] = "\xBD\xE1\xCB\xE3\xB3\xC9\xB9\xA6";
static const char MSG_BAD[] = "\xB1\xA8\xCE\xC4\xB4\xED\xCE\xF3";
static const char MSG_OVER[] = "\xBD\xF0\xB6\xEE\xB3\xAC\xCF\xDE";
/* GB2312 name of the card's issuing bank, 中国银行, in the 50-byte field at 340 of card replies. */
static const char BANK_NAME[] = "\xD6\xD0\xB9\xFA\xD2\xF8\xD0\xD0";

static void field(const char *req, int off, int len, char *out)
{
    memcpy(out, req + off, len);
    out[len] = 0;
}

static void trim(char *s)
{
    int n = strlen(s);
    while (n > 0 && s[n - 1] == ' ') s[--n] = 0;
}

/* Writes text left-aligned, space-padded, at a byte offset. */
static void put(unsigned char *resp, int off, int len, const char *text)
{
    int n = strlen(text);
    memset(resp + off, ' ', len);
    memcpy(resp + off, text, n < len ? n : len);
}

static int is_qr(const txn_t *t)
{
    return strcmp(t->app, "01") == 0;
}

static void pan_of(const txn_t *t, char *out)
{
    if (is_qr(t))
        sprintf(out, "6225********%s", t->trace + 2);
    else
        sprintf(out, "622848******%s", t->trace + 2);
}

static void reply(unsigned char *resp, const char *code, const char *msg, const txn_t *t)
{
    char buf[64];
    memset(resp, ' ', RESPONSE_SIZE);
    put(resp, 0, 2, code);
    put(resp, 44, 40, msg);
    put(resp, 84, 15, MERCHANT);
    put(resp, 99, 8, TERMINAL);
    sprintf(buf, "%06d", batch_no);
    put(resp, 107, 6, buf);
    if (!t) return;
    put(resp, 2, 4, is_qr(t) ? "YLSM" : "0102");
    pan_of(t, buf);
    put(resp, 6, 20, buf);
    put(resp, 26, 6, t->trace);
    sprintf(buf, "%012ld", t->amount);
    put(resp, 32, 12, buf);
    put(resp, 113, 4, t->date);
    put(resp, 117, 6, t->time);
    put(resp, 123, 12, t->ref);
    put(resp, 135, 6, t->auth);
    put(resp, 141, 4, t->date);
    put(resp, 160, 3, is_qr(t) ? "02" : ((t->trace[5] - '0') % 2 ? "00" : "01"));
    if (!is_qr(t)) put(resp, 340, 50, BANK_NAME);
    put(resp, 460, 50, t->txnid);
    buf[0] = t->status; buf[1] = 0;
    put(resp, 513, 1, buf);
    put(resp, 792, 3, is_qr(t) ? "YL" : "CUP");
}

static void receipt_copy(FILE *f, const txn_t *t, const char *copy)
{
    char pan[32];
    int lines = 0;
    pan_of(t, pan);
    fprintf(f, "UNIONPAY %s\n", copy); lines++;
    fprintf(f, "MERCHANT NO: %s\n", MERCHANT); lines++;
    fprintf(f, "TERMINAL NO: %s\n", TERMINAL); lines++;
    fprintf(f, "CARD NO: %s\n", pan); lines++;
    fprintf(f, "TXN TYPE: %s\n", strcmp(t->type, "00") == 0 ? "SALE" : strcmp(t->type, "01") == 0 ? "VOID" : "REFUND"); lines++;
    fprintf(f, "BATCH NO: %06d\n", batch_no); lines++;
    fprintf(f, "TRACE NO: %s\n", t->trace); lines++;
    fprintf(f, "AUTH NO: %s\n", t->auth); lines++;
    fprintf(f, "REF NO: %s\n", t->ref); lines++;
    fprintf(f, "DATE/TIME: %s %s\n", t->date, t->time); lines++;
    fprintf(f, "AMOUNT: RMB %ld.%02ld\n", t->amount / 100, t->amount % 100); lines++;
    fprintf(f, "RESULT: %s\n", t->code); lines++;
    while (lines < 32) { fprintf(f, "\n"); lines++; }
}

static void print_receipt(const txn_t *t)
{
    FILE *f = fopen(RECEIPT_PATH, "w");
    if (!f) return;
    receipt_copy(f, t, "MERCHANT COPY");
    receipt_copy(f, t, "CUSTOMER COPY");
    fclose(f);
}

static txn_t *new_txn(const char *app, const char *type, long amount, const char *txnid)
{
    time_t now = time(NULL);
    struct tm tmv;
    txn_t *t;
    if (txn_count >= MAX_TXN) txn_count = 0;
    t = &txns[txn_count];
    memset(t, 0, sizeof *t);
    localtime_r(&now, &tmv);
    strcpy(t->app, app);
    strcpy(t->type, type);
    t->amount = amount;
    trace_counter++;
    sprintf(t->trace, "%06d", trace_counter % 1000000);
    sprintf(t->ref, "%02d%02d%02d%06d", tmv.tm_hour, tmv.tm_min, tmv.tm_sec, trace_counter % 1000000);
    sprintf(t->auth, "%06d", (int)((amount * 7 + trace_counter) % 1000000));
    sprintf(t->date, "%02d%02d", tmv.tm_mon + 1, tmv.tm_mday);
    sprintf(t->time, "%02d%02d%02d", tmv.tm_hour, tmv.tm_min, tmv.tm_sec);
    strncpy(t->txnid, txnid, 50);
    t->status = '0';
    strcpy(t->code, "00");
    last_index = txn_count;
    txn_count++;
    return t;
}

static txn_t *find(const char *app, const char *what, int by)
{
    int i;
    for (i = txn_count - 1; i >= 0; i--) {
        txn_t *t = &txns[i];
        if (strcmp(t->app, app) != 0) continue;
        if (by == 0 && strcmp(t->type, "00") == 0 && t->approved && strcmp(t->ref, what) == 0) return t;
        if (by == 1 && t->approved && strcmp(t->trace, what) == 0) return t;
        if (by == 2 && strcmp(t->txnid, what) == 0) return t;
    }
    return NULL;
}

static void settle(const char *app, unsigned char *resp)
{
    int i, sales = 0, refunds = 0;
    long sale_total = 0, refund_total = 0;
    FILE *f;
    for (i = 0; i < txn_count; i++) {
        txn_t *t = &txns[i];
        if (strcmp(t->app, app) != 0 || t->settled || !t->approved) continue;
        if (strcmp(t->type, "00") == 0 && !t->voided) { sales++; sale_total += t->amount; }
        if (strcmp(t->type, "02") == 0) { refunds++; refund_total += t->amount; }
        t->settled = 1;
    }
    f = fopen(RECEIPT_PATH, "w");
    if (f) {
        fprintf(f, "SETTLEMENT %s\n", strcmp(app, "01") == 0 ? "QR" : "BANK CARD");
        fprintf(f, "MERCHANT NO: %s\n", MERCHANT);
        fprintf(f, "TERMINAL NO: %s\n", TERMINAL);
        fprintf(f, "BATCH NO: %06d\n", batch_no);
        fprintf(f, "SALE %d RMB %ld.%02ld\n", sales, sale_total / 100, sale_total % 100);
        fprintf(f, "REFUND %d RMB %ld.%02ld\n", refunds, refund_total / 100, refund_total % 100);
        fclose(f);
    }
    reply(resp, "00", MSG_SETTLED, NULL);
    batch_no++;
}

int bankall(char *request, unsigned char *response)
{
    char app[3], type[3], amount_text[13], origref[13], origdoc[7], txnid[51];
    long amount;
    txn_t *t, *orig;

    field(request, 0, 2, app);
    field(request, 18, 2, type);
    field(request, 20, 12, amount_text);
    field(request, 40, 12, origref); trim(origref);
    field(request, 52, 6, origdoc); trim(origdoc);
    field(request, 161, 50, txnid); trim(txnid);
    amount = atol(amount_text);

    if (strcmp(type, "06") == 0) { settle(app, response); return 0; }
    if (strcmp(type, "04") == 0) {
        if (last_index < 0) { reply(response, "Y4", MSG_NO_ORIG, NULL); return 0; }
        t = &txns[last_index];
        reply(response, t->code, t->approved ? MSG_OK : MSG_FAIL, t);
        print_receipt(t);
        return 0;
    }
    if (strcmp(type, "10") == 0) {
        t = find(app, txnid, 2);
        if (!t) { reply(response, "Y4", MSG_NO_ORIG, NULL); return 0; }
        reply(response, t->code, t->approved ? MSG_OK : MSG_FAIL, t);
        return 0;
    }
    if (strcmp(type, "00") == 0) {
        if (amount <= 0) { reply(response, "Y6", MSG_BAD, NULL); return 0; }
        t = new_txn(app, type, amount, txnid);
        if (amount % 100 == 51) { strcpy(t->code, "51"); t->status = '5'; }
        else t->approved = 1;
        reply(response, t->code, t->approved ? MSG_OK : MSG_FAIL, t);
        print_receipt(t);
        return 0;
    }
    if (strcmp(type, "02") == 0) {
        orig = find(app, origref, 0);
        if (!orig || orig->voided) { reply(response, "Y4", MSG_NO_ORIG, NULL); return 0; }
        if (amount <= 0) { reply(response, "Y6", MSG_BAD, NULL); return 0; }
        if (amount > orig->amount - orig->refunded) { reply(response, "25", MSG_OVER, NULL); return 0; }
        orig->refunded += amount;
        orig->status = '3';
        t = new_txn(app, type, amount, txnid);
        t->approved = 1;
        reply(response, t->code, MSG_OK, t);
        print_receipt(t);
        return 0;
    }
    if (strcmp(type, "01") == 0) {
        orig = find(app, origdoc, 1);
        if (!orig || orig->voided || strcmp(orig->type, "01") == 0) { reply(response, "Y4", MSG_NO_ORIG, NULL); return 0; }
        orig->voided = 1;
        orig->status = '2';
        t = new_txn(app, type, orig->amount, txnid);
        t->approved = 1;
        reply(response, t->code, MSG_OK, t);
        print_receipt(t);
        return 0;
    }
    reply(response, "Y6", MSG_BAD, NULL);
    return 0;
}
