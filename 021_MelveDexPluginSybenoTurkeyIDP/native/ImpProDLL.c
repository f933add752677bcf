/*
 * Replacement for the vendor's native terminal library ImpProDLL (a Windows DLL that drives a Turkish bank POS over
 * TCP or a COM port), built as libImpProDLL.so for the entry points the IDP plugin (021) calls. It answers as a plain
 * terminal would, computed from the request: ExecuteTransactionStep reports one step-info stage, then finishes the
 * transaction with the request's amount and type (approved, or declined when the amount in kurus ends in 51); the
 * result is the request's own JSON with the terminal's fields added after it (a later duplicate key replaces the
 * earlier one when the plugin reads it). The bank list holds one bank; finished transactions are kept by their unique
 * id for LastTransactionLookup, which answers IMP_RESP_TRANSACTION_NOT_FOUND for an id it never finished.
 * Amount rules for a sale (kurus): 52 - the card holder has 10.00 TL of points, the terminal asks the ECR how many to
 * use (an info request for application points, at least a tenth of the amount) and spends what the ECR answers;
 * 53 - the card holder picks 3 installments on the PED.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define TRAN_STATUS_INFO_REQUEST 4098u
#define TRAN_STATUS_STEP_INFO_RECEIVED 4100u
#define IMP_RESP_TRANSACTION_NOT_FOUND 8449u
#define IMP_STEP_INFO_TRANS_GO_ONLINE 769u
#define DLL_RETCODE_BUFFER_TOO_SMALL 61477u

static char interface_data[4096];
static char *finished[64];
static unsigned finished_count;
static char pending_id[128];
static unsigned sequence;

static unsigned long json_number(const char *json, const char *key)
{
    char pattern[64];
    snprintf(pattern, sizeof pattern, "\"%s\":", key);
    const char *at = strstr(json, pattern);
    return at ? strtoul(at + strlen(pattern), NULL, 10) : 0;
}

static void json_string(const char *json, const char *key, char *out, size_t size)
{
    char pattern[64];
    snprintf(pattern, sizeof pattern, "\"%s\":\"", key);
    const char *at = strstr(json, pattern);
    out[0] = 0;
    if (!at) return;
    at += strlen(pattern);
    size_t i = 0;
    while (at[i] && at[i] != '"' && i + 1 < size) { out[i] = at[i]; i++; }
    out[i] = 0;
}

uint32_t Imp_GetInterfaceHandleList(uint32_t *handles, uint32_t max)
{
    if (max > 0) handles[0] = 1;
    return 0;
}

uint32_t Imp_GetInterfaceID(uint32_t handle, char *id, uint32_t length)
{
    snprintf(id, length, "IF%u", handle);
    return 0;
}

uint32_t Imp_GenerateUniqueID(char **id)
{
    char *value = malloc(40);
    snprintf(value, 40, "%08lX%08X", (unsigned long)time(NULL), ++sequence);
    free(*id);
    *id = value;
    return 0;
}

uint32_t Imp_GetErrorMessage(uint32_t code, char *text)
{
    const char *message = code == 20741u ? "USER CANCEL" : code == 20754u ? "TIMEOUT" : "TERMINAL ERROR";
    snprintf(text, 200, "%s (%u)", message, code);
    return 0;
}

uint32_t Json_Imp_UpdateInterfaceXmlDataByHandle(uint32_t handle, const char *json)
{
    snprintf(interface_data, sizeof interface_data, "%s", json ? json : "");
    return strstr(interface_data, "\"szIP\"") ? 0 : 2u;
}

uint32_t Json_Imp_GetBankList(uint32_t handle, char *out, uint32_t size, uint32_t timeout)
{
    int n = snprintf(out, size, "{\"BankCount\":1,\"DefaultBank\":62,\"BankIdList\":[62]}");
    return n < (int)size ? 0 : DLL_RETCODE_BUFFER_TOO_SMALL;
}

uint32_t Json_Imp_ExecuteTransactionStep(uint32_t handle, const char *in, char *out, uint32_t size, uint32_t timeout)
{
    char id[128];
    json_string(in, "szTransUniqueID", id, sizeof id);
    size_t length = strlen(in);
    while (length > 0 && in[length - 1] != '}') length--;
    if (length == 0 || length + 1024 > size) return DLL_RETCODE_BUFFER_TOO_SMALL;

    /* First call for a transaction: the terminal reports that it goes online. */
    if (strcmp(id, pending_id) != 0)
    {
        snprintf(pending_id, sizeof pending_id, "%s", id);
        memcpy(out, in, length - 1);
        snprintf(out + length - 1, size - length + 1, ",\"PosTransStepInfo\":%u}", IMP_STEP_INFO_TRANS_GO_ONLINE);
        return TRAN_STATUS_STEP_INFO_RECEIVED;
    }
    unsigned long amount = json_number(in, "Amount");
    unsigned long type = json_number(in, "TransType");

    /* Points on the card: the terminal asks the ECR how many to use before it finishes. */
    if (type == 1 && amount % 100 == 52 && json_number(in, "InfoRequestCount") == 0)
    {
        memcpy(out, in, length - 1);
        snprintf(out + length - 1, size - length + 1,
                 ",\"stInfoRequest\":{\"InfoRequestCount\":1,\"CurrentInfoRequest\":0,\"IsAppPartialPointSupport\":true,"
                 "\"InfoList\":[{\"InfoType\":1,\"PointCode\":1,\"CardHolderPoint\":1000,\"MaxUsable\":%lu,\"MinUsable\":%lu,"
                 "\"Used\":0,\"szCaption\":\"BONUS\"}]}}", amount < 1000 ? amount : 1000, amount / 10 < 1000 ? amount / 10 : 1000);
        return TRAN_STATUS_INFO_REQUEST;
    }
    pending_id[0] = 0;
    unsigned long used = json_number(in, "Used");
    char points[256] = "";
    if (used > 0)
        snprintf(points, sizeof points, "\"stPoint\":{\"Count\":1,\"stPointInfo\":[{\"CardHolderPoint\":%lu,\"Amount\":%lu,"
                 "\"PointTypeCode\":1,\"szDescription\":\"BONUS\"}]},", 1000 - used, used);
    int approved = amount % 100 != 51;
    unsigned stan = ++sequence;
    const char *title = type == 5 ? "IADE" : type == 6 ? "IPTAL" : type == 0xF2 || type == 0x32 ? "GUN SONU" : "SATIS";
    memcpy(out, in, length - 1);
    snprintf(out + length - 1, size - length + 1,
             ",\"TransactionResult\":%d,\"szStan\":\"%06u\",\"szBatch\":\"000001\",\"szRRN\":\"%012u\","
             "\"szAuthorizationNumber\":\"%s\",\"AuthorizedBankBkmID\":62,\"CardInputType\":2,\"szPan\":\"454360******4108\","
             "\"PosTransStepInfo\":0,\"InstallmentCount\":%d,%s"
             "\"stPrintInfo\":{\"SmallFontCharCount\":44,\"MediumFontCharCount\":32,\"HugeFontCharCount\":22,\"IsLastLineReceived\":1,\"SlipLineCount\":4,"
             "\"LineData\":[{\"TicketType\":1,\"LineProperty\":0,\"LineFormat\":0,\"szLine\":\"%s\"},"
             "{\"TicketType\":1,\"LineProperty\":0,\"LineFormat\":0,\"szLine\":\"TUTAR %lu.%02lu TL %s\"},"
             "{\"TicketType\":2,\"LineProperty\":0,\"LineFormat\":0,\"szLine\":\"%s\"},"
             "{\"TicketType\":2,\"LineProperty\":0,\"LineFormat\":0,\"szLine\":\"TUTAR %lu.%02lu TL %s\"}]}}",
             approved ? 1 : 0, stan, stan, approved ? "123456" : "",
             type == 1 && amount % 100 == 53 ? 3 : 0, points, title,
             amount / 100, amount % 100, approved ? "ONAYLANDI" : "RED", title,
             amount / 100, amount % 100, approved ? "ONAYLANDI" : "RED");
    free(finished[finished_count % 64]);
    finished[finished_count++ % 64] = strdup(out);
    return 0;
}

uint32_t Json_Imp_LastTransactionLookup(uint32_t handle, const char *in, char *out, uint32_t size, uint32_t timeout)
{
    char id[128], kept[128];
    json_string(in, "szTransUniqueID", id, sizeof id);
    for (unsigned i = finished_count; i > 0 && i + 64 > finished_count; i--)
    {
        json_string(finished[(i - 1) % 64], "szTransUniqueID", kept, sizeof kept);
        if (strcmp(kept, id) != 0) continue;
        if (strlen(finished[(i - 1) % 64]) + 1 > size) return DLL_RETCODE_BUFFER_TOO_SMALL;
        strcpy(out, finished[(i - 1) % 64]);
        return 0;
    }
    /* An id the terminal never finished: the request comes back as it was, with the terminal's code. */
    snprintf(out, size, "%s", in);
    return IMP_RESP_TRANSACTION_NOT_FOUND;
}
