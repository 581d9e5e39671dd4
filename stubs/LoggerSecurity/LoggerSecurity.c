/*
 * Stand-in for LoggerSecurity.dll, the native handshake library that the usage-log Sender
 * calls through LoggerSecurityWrapper. The real library can't be had here; this one does the
 * same work with a key that it shares with the log-server stand-in (stubs/LogServer):
 *  - a challenge is a 39-character plain message, sent as its 88-byte encryption;
 *  - the server proves that it decrypted the client's challenge by answering with the plain
 *    message XORed with the key;
 *  - the client decrypts the server's 88-byte challenge and sends its 39 plain bytes back
 *    ahead of the upload.
 * An encryption is 8 random salt bytes, the 39 message bytes XORed with a key stream made from
 * the key and the salt, and 41 random filler bytes.
 * The name getters return pointers to the library's own constant strings, which the caller
 * must not free.
 * Exported under the decorated names that LoggerSecurityWrapper imports (LoggerSecurity.ld).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MESSAGE_SIZE    39
#define ENCMESSAGE_SIZE 88
#define SALT_SIZE       8

static const char key[] = "Elnerex usage log stand-in key";

static unsigned char key_stream(int i, const unsigned char *salt)
{
    return (unsigned char)(key[i % (sizeof(key) - 1)] ^ salt[i % SALT_SIZE] ^ (i * 29));
}

static void random_bytes(unsigned char *buffer, size_t length)
{
    FILE *random = fopen("/dev/urandom", "rb");
    if (random == NULL || fread(buffer, 1, length, random) != length)
    {
        srand((unsigned)time(NULL) ^ (unsigned)(size_t)buffer);
        for (size_t i = 0; i < length; i++)
            buffer[i] = (unsigned char)rand();
    }
    if (random != NULL)
        fclose(random);
}

static void encrypt(const unsigned char *plain, unsigned char *encrypted)
{
    random_bytes(encrypted, ENCMESSAGE_SIZE);
    for (int i = 0; i < MESSAGE_SIZE; i++)
        encrypted[SALT_SIZE + i] = plain[i] ^ key_stream(i, encrypted);
}

static void decrypt(const unsigned char *encrypted, unsigned char *plain)
{
    for (int i = 0; i < MESSAGE_SIZE; i++)
        plain[i] = encrypted[SALT_SIZE + i] ^ key_stream(i, encrypted);
}

void GetClientChallengeMessage(char *originalMessage, unsigned char *encryptedMessage)
{
    static const char letters[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    unsigned char random[MESSAGE_SIZE];
    random_bytes(random, MESSAGE_SIZE);
    for (int i = 0; i < MESSAGE_SIZE; i++)
        originalMessage[i] = letters[random[i] % (sizeof(letters) - 1)];
    originalMessage[MESSAGE_SIZE] = '\0';
    encrypt((const unsigned char *)originalMessage, encryptedMessage);
}

int ClientProcessServerResponse(const char *originalMessage, const unsigned char *serverResponse,
                                const unsigned char *serverChallenge, unsigned char *clientResponse)
{
    if (strlen(originalMessage) != MESSAGE_SIZE)
        return 0;
    for (int i = 0; i < MESSAGE_SIZE; i++)
    {
        if (serverResponse[i] != ((unsigned char)originalMessage[i] ^ (unsigned char)key[i % (sizeof(key) - 1)]))
            return 0;
    }
    decrypt(serverChallenge, clientResponse);
    return 1;
}

const char *GetClientChallengeMsgName(void)  { return "ClientChallenge"; }
const char *GetClientInitiateStepName(void)  { return "X-UsageLog-Step"; }
const char *GetClientInitiateStepValue(void) { return "Initiate"; }
const char *GetServerResponseNodeName(void)  { return "ServerResponse"; }
const char *GetServerMessageNodeName(void)   { return "ServerChallenge"; }
const char *GetClientUploadStepName(void)    { return "X-UsageLog-Step"; }
const char *GetClientUploadStepValue(void)   { return "Upload"; }
const char *GetFileNameHdr(void)             { return "X-UsageLog-FileName"; }
