/*
 * Replacement for the vendor's native Mada API library (madaapi_v1_9.dll) that the Alreza plugin
 * (036) calls through DllImport: the nine exports it calls, with the same arguments. The real library
 * reaches the terminal over TCP or a COM port through the vendor's own link, which we can't have; this
 * one answers as a plain Mada terminal would, from the request string:
 *   purchase  "<amount in halalas>;<print>;<ecr16>!"       approved (response code 000), or declined
 *             (116) when the amount's last two digits are 51; an amount of 0 is a data error (9).
 *   refund    "<amount>;<rrn>;<ddMMyyyy>;<print>;<ecr16>!" against an approved purchase of that RRN
 *             (26 when there is none), up to what is left of it (15 beyond).
 *   reversal  "0;<ecr16>!"                                reverses the last approved transaction.
 *   repeat    "0B!"                                       the last result again (26 when none).
 *   recon     "09;<print>!"                               totals of the batch since the last one,
 *             which it closes (13 when the batch is empty).
 * Each result comes with an HTML receipt written into the caller's UTF-16 buffer, as the real library
 * does. The TCP calls need an address and port (-3 without), as the real library needs them to
 * connect. Each call is appended to mada_<yyyyMMdd>.log in the folder given to api_SetLogFilePath.
 * Built by the plugin's project with gcc into libmadaapi.so.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAX_TXN 1024
#define RECEIPT_CAPACITY 15000

typedef struct {
    char type[12];      /* PURCHASE, REFUND, REVERSAL */
    long amount;        /* halalas */
    long refunded;
    int approved;
    int reversed;
    int batch;          /* still in the open batch */
    char pan[24], stan[8], datetime[16], exp[8], rrn[16], auth[8], rsp[4], ecr[20];
} txn_t;

static txn_t txns[MAX_TXN];
static int txn_count;
static int stan_counter;
static int has_last;
static txn_t last;
static char last_html[RECEIPT_CAPACITY];
static char log_path[1024];

static const char *TERMINAL_ID = "3600000000000001";
static const char *MERCHANT_ID = "360000000000001";
static const char *VERSION = "1.9";

static void put(char *dst, const char *src)
{
    if (dst) strcpy(dst, src);
}

static void log_line(const char *what, const char *request, int code)
{
    char file[1200];
    time_t now = time(NULL);
    struct tm tmv;
    FILE *f;
    if (!log_path[0]) return;
    localtime_r(&now, &tmv);
    snprintf(file, sizeof file, "%s/mada_%04d%02d%02d.log", log_path, tmv.tm_year + 1900, tmv.tm_mon + 1, tmv.tm_mday);
    f = fopen(file, "a");
    if (!f) return;
    fprintf(f, "%02d:%02d:%02d %s request=%s result=%d\n", tmv.tm_hour, tmv.tm_min, tmv.tm_sec, what, request ? request : "", code);
    fclose(f);
}

/* Copies the request out of the caller's buffer, up to the "!" that ends it. */
static void read_request(const char *buffer, int length, char *out, int size)
{
    int i, n = 0;
    for (i = 0; buffer && i < length && n < size - 1 && buffer[i] && buffer[i] != '!'; i++)
        out[n++] = buffer[i];
    out[n] = 0;
}

/* Splits "a;b;c" into fields (in place). */
static int split(char *text, char **fields, int max)
{
    int n = 0;
    char *p = text;
    while (n < max) {
        fields[n++] = p;
        p = strchr(p, ';');
        if (!p) break;
        *p++ = 0;
    }
    return n;
}

static void to_wide(uint16_t *dst, int capacity, const char *src)
{
    int i;
    if (!dst || capacity <= 0) return;
    for (i = 0; src[i] && i < capacity - 1; i++) dst[i] = (uint16_t)(unsigned char)src[i];
    dst[i] = 0;
}

static void format_amount(char *out, size_t size, long halalas)
{
    snprintf(out, size, "%ld.%02ld", halalas / 100, halalas % 100);
}

static void row(char *html, size_t size, const char *left, const char *right)
{
    size_t used = strlen(html);
    snprintf(html + used, size - used, "<font style=\"text-align: left\">%s</font><font style=\"text-align: right\">%s</font><br>", left, right);
}

static void separator(char *html, size_t size, char mark)
{
    size_t used = strlen(html);
    snprintf(html + used, size - used, "<font>%c%c%c%c%c%c%c%c%c%c%c%c</font><br>", mark, mark, mark, mark, mark, mark, mark, mark, mark, mark, mark, mark);
}

static void center(char *html, size_t size, const char *text, int bold)
{
    size_t used = strlen(html);
    snprintf(html + used, size - used, bold ? "<center><font size=\"4\"><b>%s</b></font></center>" : "<center><font size=\"3\">%s</font></center>", text);
}

static void receipt(const txn_t *t, char *html, size_t size)
{
    char amount[32];
    format_amount(amount, sizeof amount, t->amount);
    snprintf(html, size, "<!DOCTYPE html><html><body>");
    center(html, size, "mada", 1);
    center(html, size, t->type, 0);
    row(html, size, "TERMINAL", TERMINAL_ID);
    row(html, size, "MERCHANT", MERCHANT_ID);
    row(html, size, "DATE/TIME", t->datetime);
    row(html, size, "CARD", t->pan);
    row(html, size, "EXPIRY", t->exp);
    row(html, size, "AMOUNT SAR", amount);
    row(html, size, "STAN", t->stan);
    row(html, size, "RRN", t->rrn);
    row(html, size, "AUTH CODE", t->auth);
    row(html, size, "RESPONSE", t->rsp);
    center(html, size, t->approved ? "APPROVED" : "DECLINED", 1);
    strncat(html, "</body></html>", size - strlen(html) - 1);
}

static void fill_outputs(const txn_t *t, char *panNo, char *purAmount, char *stanNo, char *dataTime, char *expDate,
                         char *trxRrn, char *authCode, char *rspCode, char *terminalId, char *schemeId, char *merchantId,
                         char *additionalAmount, char *ecrRefNo, char *version)
{
    char amount[16];
    snprintf(amount, sizeof amount, "%012ld", t->amount);
    put(panNo, t->pan);
    put(purAmount, amount);
    put(stanNo, t->stan);
    put(dataTime, t->datetime);
    put(expDate, t->exp);
    put(trxRrn, t->rrn);
    put(authCode, t->auth);
    put(rspCode, t->rsp);
    put(terminalId, TERMINAL_ID);
    put(schemeId, "P1");
    put(merchantId, MERCHANT_ID);
    put(additionalAmount, "000000000000");
    put(ecrRefNo, t->ecr);
    put(version, VERSION);
}

static txn_t *new_txn(const char *type, long amount, const char *ecr)
{
    txn_t *t;
    time_t now = time(NULL);
    struct tm tmv;
    if (txn_count >= MAX_TXN) return NULL;
    t = &txns[txn_count++];
    memset(t, 0, sizeof *t);
    localtime_r(&now, &tmv);
    stan_counter++;
    snprintf(t->type, sizeof t->type, "%s", type);
    t->amount = amount;
    t->batch = 1;
    snprintf(t->stan, sizeof t->stan, "%06d", stan_counter % 1000000);
    snprintf(t->datetime, sizeof t->datetime, "%02d%02d%02d%02d%02d%02d", tmv.tm_year % 100, tmv.tm_mon + 1, tmv.tm_mday, tmv.tm_hour, tmv.tm_min, tmv.tm_sec);
    snprintf(t->exp, sizeof t->exp, "%02d%02d", (tmv.tm_year + 3) % 100, tmv.tm_mon + 1);
    snprintf(t->rrn, sizeof t->rrn, "%02d%02d%02d%06d", tmv.tm_year % 100, tmv.tm_mon + 1, tmv.tm_mday, stan_counter % 1000000);
    snprintf(t->ecr, sizeof t->ecr, "%.16s", ecr ? ecr : "");
    return t;
}

/* The card "read" for a sale: the PAN tail follows the amount and the STAN. */
static void read_card(txn_t *t)
{
    snprintf(t->pan, sizeof t->pan, "588845******%04ld", (t->amount * 7 + stan_counter * 131) % 10000);
}

static txn_t *find_rrn(const char *rrn)
{
    int i;
    for (i = txn_count - 1; i >= 0; i--)
        if (strcmp(txns[i].rrn, rrn) == 0 && strcmp(txns[i].type, "PURCHASE") == 0) return &txns[i];
    return NULL;
}

static int run(const char *request, int transactionType, txn_t **result)
{
    char text[512];
    char *f[8];
    int n;
    txn_t *t, *orig;
    long amount;
    snprintf(text, sizeof text, "%s", request);
    n = split(text, f, 8);
    *result = NULL;
    switch (transactionType) {
    case 0: /* purchase */
        if (n < 3) return -5;
        amount = atol(f[0]);
        if (amount <= 0) return 9;
        t = new_txn("PURCHASE", amount, f[2]);
        if (!t) return 11;
        read_card(t);
        t->approved = (amount % 100) != 51;
        put(t->rsp, t->approved ? "000" : "116");
        if (t->approved) snprintf(t->auth, sizeof t->auth, "%06d", (stan_counter * 7919) % 1000000);
        *result = t;
        return 0;
    case 2: /* refund */
        if (n < 5) return -5;
        amount = atol(f[0]);
        orig = find_rrn(f[1]);
        if (!orig || !orig->approved) return 26;
        if (orig->reversed || amount <= 0 || amount > orig->amount - orig->refunded) return 15;
        t = new_txn("REFUND", amount, f[4]);
        if (!t) return 11;
        snprintf(t->pan, sizeof t->pan, "%s", orig->pan);
        orig->refunded += amount;
        t->approved = 1;
        put(t->rsp, "000");
        snprintf(t->auth, sizeof t->auth, "%06d", (stan_counter * 7919) % 1000000);
        *result = t;
        return 0;
    case 3: /* reversal of the last approved transaction */
        if (n < 2) return -5;
        for (orig = NULL, n = txn_count - 1; n >= 0; n--)
            if (txns[n].approved && strcmp(txns[n].type, "REVERSAL") != 0) { orig = &txns[n]; break; }
        if (!orig || orig->reversed) return 27;
        orig->reversed = 1;
        t = new_txn("REVERSAL", orig->amount, f[1]);
        if (!t) return 11;
        snprintf(t->pan, sizeof t->pan, "%s", orig->pan);
        t->approved = 1;
        put(t->rsp, "400");
        *result = t;
        return 0;
    default:
        return 15;
    }
}

static int transaction(const char *what, const char *in, int inLength, int transactionType,
                       char *panNo, char *purAmount, char *stanNo, char *dataTime, char *expDate, char *trxRrn,
                       char *authCode, char *rspCode, char *terminalId, char *schemeId, char *merchantId,
                       char *additionalAmount, char *ecrRefNo, char *version, uint16_t *outResp, int capacity)
{
    char request[512];
    txn_t *t;
    int code;
    read_request(in, inLength, request, sizeof request);
    code = run(request, transactionType, &t);
    log_line(what, request, code);
    if (code != 0 || !t) return code;
    fill_outputs(t, panNo, purAmount, stanNo, dataTime, expDate, trxRrn, authCode, rspCode, terminalId, schemeId,
                 merchantId, additionalAmount, ecrRefNo, version);
    receipt(t, last_html, sizeof last_html);
    to_wide(outResp, capacity, last_html);
    last = *t;
    has_last = 1;
    return 0;
}

static int repeat(const char *in, int inLength, char *panNo, char *purAmount, char *stanNo, char *dataTime,
                  char *expDate, char *trxRrn, char *authCode, char *rspCode, char *terminalId, char *schemeId,
                  char *merchantId, char *additionalAmount, char *ecrRefNo, char *version, char *cardScheme,
                  uint16_t *outResp)
{
    char request[64];
    read_request(in, inLength, request, sizeof request);
    log_line("repeat", request, has_last ? 0 : 26);
    if (strcmp(request, "0B") != 0) return -5;
    if (!has_last) return 26;
    fill_outputs(&last, panNo, purAmount, stanNo, dataTime, expDate, trxRrn, authCode, rspCode, terminalId, schemeId,
                 merchantId, additionalAmount, ecrRefNo, version);
    put(cardScheme, "mada");
    to_wide(outResp, RECEIPT_CAPACITY, last_html);
    return 0;
}

static int reconcile(const char *in, int inLength, uint16_t *outResp, int capacity, char *rspCode, char *terminalTotal,
                     char *hostTotal, char *stanNo, char *dataTime, char *terminalId, char *merchantId)
{
    char request[64], html[RECEIPT_CAPACITY], value[64], amount[32];
    int i, purchases = 0, refunds = 0, reversals = 0;
    long purchaseTotal = 0, refundTotal = 0, reversalTotal = 0;
    time_t now = time(NULL);
    struct tm tmv;
    read_request(in, inLength, request, sizeof request);
    if (strncmp(request, "09", 2) != 0) { log_line("recon", request, -5); return -5; }
    for (i = 0; i < txn_count; i++) {
        txn_t *t = &txns[i];
        if (!t->batch || !t->approved) continue;
        if (strcmp(t->type, "PURCHASE") == 0) { purchases++; purchaseTotal += t->amount; }
        else if (strcmp(t->type, "REFUND") == 0) { refunds++; refundTotal += t->amount; }
        else { reversals++; reversalTotal += t->amount; }
    }
    if (purchases + refunds + reversals == 0) { log_line("recon", request, 13); return 13; }
    for (i = 0; i < txn_count; i++) txns[i].batch = 0;
    localtime_r(&now, &tmv);
    stan_counter++;
    snprintf(html, sizeof html, "<!DOCTYPE html><html><body>");
    center(html, sizeof html, "mada", 1);
    center(html, sizeof html, "RECONCILIATION", 0);
    row(html, sizeof html, "TERMINAL", TERMINAL_ID);
    snprintf(value, sizeof value, "%02d/%02d/%04d %02d:%02d", tmv.tm_mday, tmv.tm_mon + 1, tmv.tm_year + 1900, tmv.tm_hour, tmv.tm_min);
    row(html, sizeof html, "DATE/TIME", value);
    separator(html, sizeof html, '=');
    format_amount(amount, sizeof amount, purchaseTotal);
    snprintf(value, sizeof value, "%d / %s", purchases, amount);
    row(html, sizeof html, "PURCHASE", value);
    format_amount(amount, sizeof amount, refundTotal);
    snprintf(value, sizeof value, "%d / %s", refunds, amount);
    row(html, sizeof html, "REFUND", value);
    format_amount(amount, sizeof amount, reversalTotal);
    snprintf(value, sizeof value, "%d / %s", reversals, amount);
    row(html, sizeof html, "REVERSAL", value);
    format_amount(amount, sizeof amount, purchaseTotal - refundTotal - reversalTotal);
    row(html, sizeof html, "NET SAR", amount);
    center(html, sizeof html, "*** BALANCED ***", 1);
    strncat(html, "</body></html>", sizeof html - strlen(html) - 1);
    to_wide(outResp, capacity, html);
    snprintf(value, sizeof value, "%d;%ld;%d;%ld", purchases, purchaseTotal, refunds + reversals, refundTotal + reversalTotal);
    put(rspCode, "500");
    put(terminalTotal, value);
    put(hostTotal, value);
    snprintf(value, sizeof value, "%06d", stan_counter % 1000000);
    put(stanNo, value);
    snprintf(value, sizeof value, "%02d%02d%02d%02d%02d%02d", tmv.tm_year % 100, tmv.tm_mon + 1, tmv.tm_mday, tmv.tm_hour, tmv.tm_min, tmv.tm_sec);
    put(dataTime, value);
    put(terminalId, TERMINAL_ID);
    put(merchantId, MERCHANT_ID);
    log_line("recon", request, 0);
    return 0;
}

static int has_address(const char *ip, const char *port)
{
    return ip && ip[0] && port && port[0];
}

int api_RequestTCPIPTrxn(const char *ip, const char *port, const char *inOutBuff, int *intVal, int transactionType,
                         char *panNo, char *purAmount, char *stanNo, char *dataTime, char *expDate, char *trxRrn,
                         char *authCode, char *rspCode, char *terminalId, char *schemeId, char *merchantId,
                         char *additionalAmount, char *ecrRefNo, char *version, uint16_t *outResp, int *outRespLen)
{
    if (!has_address(ip, port)) return -3;
    return transaction("tcp", inOutBuff, intVal ? *intVal : 0, transactionType, panNo, purAmount, stanNo, dataTime,
                       expDate, trxRrn, authCode, rspCode, terminalId, schemeId, merchantId, additionalAmount, ecrRefNo,
                       version, outResp, outRespLen ? *outRespLen : 0);
}

int api_RequestCOMTrxn(int port, int baudRate, int x, int y, int z, const char *inOutBuff, const unsigned char *intVal,
                       int transactionType, char *panNo, char *purAmount, char *stanNo, char *dataTime, char *expDate,
                       char *trxRrn, char *authCode, char *rspCode, char *terminalId, char *schemeId, char *merchantId,
                       char *additionalAmount, char *ecrRefNo, char *version, uint16_t *outResp, unsigned char *outRespLen)
{
    if (port <= 0) return -3;
    return transaction("com", inOutBuff, intVal ? intVal[0] : 0, transactionType, panNo, purAmount, stanNo, dataTime,
                       expDate, trxRrn, authCode, rspCode, terminalId, schemeId, merchantId, additionalAmount, ecrRefNo,
                       version, outResp, RECEIPT_CAPACITY);
}

int api_RequestTCPIPRepeat(const char *ip, const char *port, const char *inOutBuff, const unsigned char *intVal,
                           char *panNo, char *purAmount, char *stanNo, char *dataTime, char *expDate, char *trxRrn,
                           char *authCode, char *rspCode, char *terminalId, char *schemeId, char *merchantId,
                           char *additionalAmount, char *ecrRefNo, char *version, char *cardScheme, uint16_t *outResp,
                           unsigned char *outRespLen)
{
    if (!has_address(ip, port)) return -3;
    return repeat(inOutBuff, intVal ? intVal[0] : 0, panNo, purAmount, stanNo, dataTime, expDate, trxRrn, authCode,
                  rspCode, terminalId, schemeId, merchantId, additionalAmount, ecrRefNo, version, cardScheme, outResp);
}

int api_RequestCOMRepeat(int port, int baudRate, int parity, int dataBits, int stopBits, const char *inOutBuff,
                         const unsigned char *intVal, char *panNo, char *purAmount, char *stanNo, char *dataTime,
                         char *expDate, char *trxRrn, char *authCode, char *rspCode, char *terminalId, char *schemeId,
                         char *merchantId, char *additionalAmount, char *ecrRefNo, char *version, uint16_t *outResp,
                         unsigned char *outRespLen)
{
    if (port <= 0) return -3;
    return repeat(inOutBuff, intVal ? intVal[0] : 0, panNo, purAmount, stanNo, dataTime, expDate, trxRrn, authCode,
                  rspCode, terminalId, schemeId, merchantId, additionalAmount, ecrRefNo, version, NULL, outResp);
}

int api_RequestTCPIPReconTrxn(const char *ip, const char *port, const char *inReqBuff, int *inReqLen, uint16_t *outresp,
                              int *outRspLen, char *rspCode, char *terminalTotal, char *hostTotal, char *stanNo,
                              char *dataTime, char *terminalId, char *merchantId)
{
    if (!has_address(ip, port)) return -3;
    return reconcile(inReqBuff, inReqLen ? *inReqLen : 0, outresp, outRspLen ? *outRspLen : 0, rspCode, terminalTotal,
                     hostTotal, stanNo, dataTime, terminalId, merchantId);
}

int api_RequestReconTCPIPWORcpt(const char *ip, const char *port, const char *inOutBuff, int *inReqLen, char *rspCode,
                                char *terminalTotal, char *hostTotal, char *stanNo, char *dataTime, char *terminalId,
                                char *merchantId)
{
    if (!has_address(ip, port)) return -3;
    return reconcile(inOutBuff, inReqLen ? *inReqLen : 0, NULL, 0, rspCode, terminalTotal, hostTotal, stanNo, dataTime,
                     terminalId, merchantId);
}

int api_RequestReconCOMWORcpt(int port, int rate, int x, int y, int z, const char *inOutBuff, int *intVal,
                              char *rspCode, char *terminalTotal, char *hostTotal, char *stanNo, char *dataTime,
                              char *terminalId, char *merchantId)
{
    if (port <= 0) return -3;
    return reconcile(inOutBuff, intVal ? *intVal : 0, NULL, 0, rspCode, terminalTotal, hostTotal, stanNo, dataTime,
                     terminalId, merchantId);
}

/* The caller passes the folder without a terminating NUL: the path is read up to the first byte that
 * cannot be part of one. */
int api_SetLogFilePath(const char *filePath)
{
    int i;
    for (i = 0; filePath && i < (int)sizeof log_path - 1 && (unsigned char)filePath[i] >= 0x20 && (unsigned char)filePath[i] < 0x7f; i++)
        log_path[i] = filePath[i];
    log_path[i] = 0;
    return log_path[0] ? 0 : -5;
}
