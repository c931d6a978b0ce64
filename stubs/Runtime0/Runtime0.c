/* Stand-in for Runtime0.dll, the native library of the device image: a TLS client stream over memory
 * buffers (SSLStream*), AES-256-CBC and AES-256-GCM, and zlib, with the entry points, signatures and
 * return codes that the program's P/Invoke declarations use. The work is done by OpenSSL and zlib.
 * Strings from and to the program are UTF-16 (CharSet.Unicode, LPWStr). */
#include <openssl/ssl.h>
#include <openssl/err.h>
#include <openssl/evp.h>
#include <openssl/x509v3.h>
#include <zlib.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

/* CertificateErrorCode of the program */
enum { OK = 0, HANDSHAKE_TO_CONTINUE = 1, WRITE_TO_CONTINUE = 2, INVALID_CERTIFICATE = 3,
       INVALID_PEER_SUBJECT_NAME = 4, EXPIRED_CERTIFICATE = 5, SELF_SIGNED_CERTIFICATE = 6, COMMUNICATION_ERROR = 7 };

static X509_STORE *trust_store;

static char *from_utf16(const wchar16 *text)
{
    size_t n = 0, i, o = 0;
    char *out;
    if (!text) return strdup("");
    while (text[n]) n++;
    out = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        unsigned c = text[i];
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xc0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3f)); }
        else { out[o++] = (char)(0xe0 | c >> 12); out[o++] = (char)(0x80 | ((c >> 6) & 0x3f)); out[o++] = (char)(0x80 | (c & 0x3f)); }
    }
    out[o] = 0;
    return out;
}

static void to_utf16(wchar16 *out, size_t size, const char *text)
{
    size_t i = 0;
    for (; text && text[i] && i + 1 < size; i++) out[i] = (unsigned char)text[i];
    out[i] = 0;
}

/* The trust store: the PEM certificates found in the given text. */
int SSLStreamSetTrustStore(const wchar16 *content)
{
    char *text = from_utf16(content);
    BIO *bio = BIO_new_mem_buf(text, -1);
    X509 *cert;
    int count = 0;
    if (trust_store) X509_STORE_free(trust_store);
    trust_store = X509_STORE_new();
    while ((cert = PEM_read_bio_X509(bio, NULL, NULL, NULL)) != NULL) {
        X509_STORE_add_cert(trust_store, cert);
        X509_free(cert);
        count++;
    }
    ERR_clear_error();
    BIO_free(bio);
    free(text);
    return count ? OK : INVALID_CERTIFICATE;
}

typedef struct {
    int Status;
    wchar16 *ProtocolName, *CipherName;
    int CipherStrength;
    wchar16 *HashName, *HashStrength, *KeyExchangeName, *KeyExchangeStrength, *CertificateName;
} HandshakeResult;

typedef struct {
    SSL_CTX *ctx;
    SSL *ssl;
    BIO *in, *out;
    char *host;
    unsigned char *outgoing, *incoming;
    int status;
    HandshakeResult result;
    wchar16 texts[8][256];
    wchar16 error[256];
} Stream;

void *SSLStreamCreate(void)
{
    Stream *s = calloc(1, sizeof(Stream));
    s->ctx = SSL_CTX_new(TLS_client_method());
    SSL_CTX_set_verify(s->ctx, SSL_VERIFY_NONE, NULL);
    if (trust_store) {
        X509_STORE_up_ref(trust_store);
        SSL_CTX_set_cert_store(s->ctx, trust_store);
    }
    s->ssl = SSL_new(s->ctx);
    s->in = BIO_new(BIO_s_mem());
    s->out = BIO_new(BIO_s_mem());
    SSL_set_bio(s->ssl, s->in, s->out);
    SSL_set_connect_state(s->ssl);
    return s;
}

int SSLStreamClose(Stream *s)
{
    if (!s) return COMMUNICATION_ERROR;
    SSL_free(s->ssl);
    SSL_CTX_free(s->ctx);
    free(s->host);
    free(s->outgoing);
    free(s->incoming);
    free(s);
    return OK;
}

static void set_error(Stream *s, const char *prefix)
{
    char text[200];
    unsigned long e = ERR_get_error();
    snprintf(text, sizeof text, "%s%s", prefix, e ? ERR_error_string(e, NULL) : "");
    to_utf16(s->error, 256, text);
    ERR_clear_error();
}

/* After the handshake: whether the trust store vouches for the server's certificate and its name. */
static int check_certificate(Stream *s)
{
    long verify = SSL_get_verify_result(s->ssl);
    X509 *cert = SSL_get1_peer_certificate(s->ssl);
    int code = OK;
    if (!cert) return INVALID_CERTIFICATE;
    if (verify == X509_V_ERR_CERT_HAS_EXPIRED || verify == X509_V_ERR_CERT_NOT_YET_VALID) code = EXPIRED_CERTIFICATE;
    else if (verify == X509_V_ERR_DEPTH_ZERO_SELF_SIGNED_CERT || verify == X509_V_ERR_SELF_SIGNED_CERT_IN_CHAIN) code = SELF_SIGNED_CERTIFICATE;
    else if (verify != X509_V_OK) code = INVALID_CERTIFICATE;
    else if (s->host && X509_check_host(cert, s->host, 0, 0, NULL) != 1 && X509_check_ip_asc(cert, s->host, 0) != 1) code = INVALID_PEER_SUBJECT_NAME;
    X509_free(cert);
    return code;
}

static int step(Stream *s)
{
    int r = SSL_do_handshake(s->ssl);
    if (r == 1) {
        s->status = check_certificate(s);
        return s->status;
    }
    r = SSL_get_error(s->ssl, r);
    if (r == SSL_ERROR_WANT_READ || r == SSL_ERROR_WANT_WRITE) return HANDSHAKE_TO_CONTINUE;
    set_error(s, "handshake: ");
    return COMMUNICATION_ERROR;
}

int SSLStreamStartHandshake(Stream *s, const wchar16 *host)
{
    free(s->host);
    s->host = from_utf16(host);
    SSL_set_tlsext_host_name(s->ssl, s->host);
    return step(s);
}

int SSLStreamContinueHandshake(Stream *s)
{
    return step(s);
}

void *SSLStreamGetHandshakeResult(Stream *s)
{
    const SSL_CIPHER *cipher = SSL_get_current_cipher(s->ssl);
    X509 *cert = SSL_get1_peer_certificate(s->ssl);
    char subject[256] = "", bits[16];
    wchar16 **fields[] = { &s->result.ProtocolName, &s->result.CipherName, &s->result.HashName, &s->result.HashStrength,
                           &s->result.KeyExchangeName, &s->result.KeyExchangeStrength, &s->result.CertificateName };
    const char *values[7];
    int i;
    if (cert) { X509_NAME_oneline(X509_get_subject_name(cert), subject, sizeof subject); X509_free(cert); }
    snprintf(bits, sizeof bits, "%d", cipher ? SSL_CIPHER_get_bits(cipher, NULL) : 0);
    values[0] = SSL_get_version(s->ssl);
    values[1] = cipher ? SSL_CIPHER_get_name(cipher) : "";
    values[2] = cipher ? OBJ_nid2sn(SSL_CIPHER_get_digest_nid(cipher)) : "";
    values[3] = bits;
    values[4] = cipher ? OBJ_nid2sn(SSL_CIPHER_get_kx_nid(cipher)) : "";
    values[5] = bits;
    values[6] = subject;
    for (i = 0; i < 7; i++) {
        to_utf16(s->texts[i], 256, values[i] ? values[i] : "");
        *fields[i] = s->texts[i];
    }
    s->result.Status = s->status;
    s->result.CipherStrength = cipher ? SSL_CIPHER_get_bits(cipher, NULL) : 0;
    return &s->result;
}

int SSLStreamWrite(Stream *s, const void *data, uint32_t length)
{
    int r = length ? SSL_write(s->ssl, data, (int)length) : 0;
    if (r == (int)length) return OK;
    if (r > 0) return WRITE_TO_CONTINUE;
    set_error(s, "write: ");
    return COMMUNICATION_ERROR;
}

int SSLStreamContinueWrite(Stream *s)
{
    return BIO_ctrl_pending(s->out) ? WRITE_TO_CONTINUE : OK;
}

/* The TLS records waiting to go to the server; the buffer stays valid until the next call. */
int SSLStreamGetEncryptedDataToSend(Stream *s, unsigned char **data, uint32_t *length)
{
    size_t n = BIO_ctrl_pending(s->out);
    free(s->outgoing);
    s->outgoing = NULL;
    *data = NULL;
    *length = 0;
    if (n) {
        s->outgoing = malloc(n);
        *length = (uint32_t)BIO_read(s->out, s->outgoing, (int)n);
        *data = s->outgoing;
    }
    return OK;
}

int SSLStreamFlushRead(Stream *s, const void *data, uint32_t length)
{
    return BIO_write(s->in, data, (int)length) == (int)length ? OK : COMMUNICATION_ERROR;
}

/* All the application data that the received records held. */
int SSLStreamGetDecryptedData(Stream *s, unsigned char **data, uint32_t *length)
{
    size_t size = 0, capacity = 16384;
    int r;
    free(s->incoming);
    s->incoming = malloc(capacity);
    for (;;) {
        if (capacity - size < 16384) s->incoming = realloc(s->incoming, capacity *= 2);
        r = SSL_read(s->ssl, s->incoming + size, (int)(capacity - size));
        if (r <= 0) break;
        size += (size_t)r;
    }
    *data = size ? s->incoming : NULL;
    *length = (uint32_t)size;
    r = SSL_get_error(s->ssl, r);
    if (size == 0 && r != SSL_ERROR_WANT_READ && r != SSL_ERROR_ZERO_RETURN) {
        set_error(s, "read: ");
        return COMMUNICATION_ERROR;
    }
    return OK;
}

void *SSLStreamGetErrorString(Stream *s)
{
    return s ? s->error : NULL;
}

/* AES-256: one cipher context with its key and IV; each call encrypts or decrypts one whole message. */
typedef struct { unsigned char key[32], iv[16]; int iv_length; } Aes;

void *CreateAes256CbcEncryptor(void) { return calloc(1, sizeof(Aes)); }
void CloseAes256CbcEncryptor(Aes *a) { free(a); }
void *CreateAes256GcmEncryptor(void) { return calloc(1, sizeof(Aes)); }
void CloseAes256GcmEncryptor(Aes *a) { free(a); }

static void set_bytes(unsigned char *to, int size, const unsigned char *from, int offset, int length, int *set)
{
    memset(to, 0, (size_t)size);
    memcpy(to, from + offset, (size_t)(length < size ? length : size));
    if (set) *set = length < size ? length : size;
}

void SetAes256CbcKey(Aes *a, const unsigned char *key, int offset, int length) { set_bytes(a->key, 32, key, offset, length, NULL); }
void SetAes256CbcIV(Aes *a, const unsigned char *iv, int offset, int length) { set_bytes(a->iv, 16, iv, offset, length, &a->iv_length); }
void SetAes256GcmKey(Aes *a, const unsigned char *key, int offset, int length) { set_bytes(a->key, 32, key, offset, length, NULL); }
void SetAes256GcmIV(Aes *a, const unsigned char *iv, int offset, int length) { set_bytes(a->iv, 16, iv, offset, length, &a->iv_length); }

static int cbc(Aes *a, int encrypt, const unsigned char *in, int in_offset, int in_length, unsigned char *out, int out_offset, int *out_length)
{
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int n = 0, last = 0, ok;
    ok = EVP_CipherInit_ex(ctx, EVP_aes_256_cbc(), NULL, a->key, a->iv, encrypt)
        && EVP_CipherUpdate(ctx, out + out_offset, &n, in + in_offset, in_length)
        && EVP_CipherFinal_ex(ctx, out + out_offset + n, &last);
    EVP_CIPHER_CTX_free(ctx);
    *out_length = ok ? n + last : 0;
    return ok;
}

char Aes256CbcEncrypt(Aes *a, const unsigned char *in, int io, int il, unsigned char *out, int oo, int *ol) { return (char)cbc(a, 1, in, io, il, out, oo, ol); }
char Aes256CbcDecrypt(Aes *a, const unsigned char *in, int io, int il, unsigned char *out, int oo, int *ol) { return (char)cbc(a, 0, in, io, il, out, oo, ol); }

static int gcm(Aes *a, int encrypt, const unsigned char *in, int in_offset, int in_length, unsigned char *out, int out_offset,
               int *out_length, unsigned char *tag, int tag_offset, int tag_length)
{
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int n = 0, last = 0, ok;
    ok = EVP_CipherInit_ex(ctx, EVP_aes_256_gcm(), NULL, NULL, NULL, encrypt)
        && EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_IVLEN, a->iv_length ? a->iv_length : 12, NULL)
        && EVP_CipherInit_ex(ctx, NULL, NULL, a->key, a->iv, encrypt)
        && (encrypt || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, tag_length, tag + tag_offset))
        && EVP_CipherUpdate(ctx, out + out_offset, &n, in + in_offset, in_length)
        && EVP_CipherFinal_ex(ctx, out + out_offset + n, &last)
        && (!encrypt || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, tag_length, tag + tag_offset));
    EVP_CIPHER_CTX_free(ctx);
    *out_length = ok ? n + last : 0;
    return ok;
}

char Aes256GcmEncrypt(Aes *a, const unsigned char *in, int io, int il, unsigned char *out, int oo, int *ol, unsigned char *tag, int to, int tl)
{ return (char)gcm(a, 1, in, io, il, out, oo, ol, tag, to, tl); }
char Aes256GcmDecrypt(Aes *a, const unsigned char *in, int io, int il, unsigned char *out, int oo, int *ol, unsigned char *tag, int to, int tl)
{ return (char)gcm(a, 0, in, io, il, out, oo, ol, tag, to, tl); }

/* The "2" forms carry the 16-byte tag after the cipher text. */
char Aes256GcmEncrypt2(Aes *a, const unsigned char *in, int io, int il, unsigned char *out, int oo, int *ol)
{
    int ok = gcm(a, 1, in, io, il, out, oo, ol, out + oo + il, 0, 16);
    if (ok) *ol += 16;
    return (char)ok;
}

char Aes256GcmDecrypt2(Aes *a, const unsigned char *in, int io, int il, unsigned char *out, int oo, int *ol)
{
    unsigned char tag[16];
    if (il < 16) return 0;
    memcpy(tag, in + io + il - 16, 16);
    return (char)gcm(a, 0, in, io, il - 16, out, oo, ol, tag, 0, 16);
}

/* zlib with 32-bit lengths, as the program declares them. */
int zlib_compress2(unsigned char *dest, uint32_t *dest_length, const unsigned char *source, uint32_t source_length, int level)
{
    uLongf n = *dest_length;
    int r = compress2(dest, &n, source, source_length, level);
    *dest_length = (uint32_t)n;
    return r;
}

uint32_t zlib_compressBound(uint32_t source_length) { return (uint32_t)compressBound(source_length); }

int zlib_uncompress(unsigned char *dest, uint32_t *dest_length, const unsigned char *source, uint32_t source_length)
{
    uLongf n = *dest_length;
    int r = uncompress(dest, &n, source, source_length);
    *dest_length = (uint32_t)n;
    return r;
}
