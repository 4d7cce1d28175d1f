// Stand-in for the WhatsApp bridge. The real bridge is a Node.js program on the Baileys library,
// logged in to WhatsApp's servers, which can't be had here. This one speaks the same JSON lines
// with BaileysRouter and needs no npm package:
// - on stdout, one request a line: {"Api":..., "Method":..., "Body":"<JSON text>"};
// - on stdin, one message to send a line (VMBaileys.VMSendMessage).
// It starts as Connection/Ready, then Connection/Open when profile/creds.json is in its folder;
// otherwise it shows a fresh QR (Connection/ScanQr), stands in for the phone that scans it by
// writing profile/creds.json, and opens. Each message is answered by Message/Send and, as
// delivered, Message/Update.
'use strict';
const crypto = require('crypto');
const fs = require('fs');
const path = require('path');
const readline = require('readline');

const profilePath = path.join(__dirname, 'profile');
const credsPath = path.join(profilePath, 'creds.json');
// A message delivered to the phone.
const DELIVERY_ACK = 3;

function print(api, method, body) {
    process.stdout.write(JSON.stringify({ Api: api, Method: method, Body: JSON.stringify(body) }) + '\n');
}

print('Connection', 'Ready', {});
if (!fs.existsSync(credsPath)) {
    print('Connection', 'ScanQr', { QrCode: crypto.randomBytes(32).toString('base64') });
    fs.mkdirSync(profilePath, { recursive: true });
    fs.writeFileSync(credsPath, JSON.stringify({ id: crypto.randomUUID(), registered: new Date().toISOString() }));
}
print('Connection', 'Open', {});

const input = readline.createInterface({ input: process.stdin });
input.on('line', (line) => {
    let message;
    try {
        message = JSON.parse(line);
    } catch (error) {
        process.stderr.write(`bridge: not a message: ${line}\n`);
        return;
    }
    const whatsappMessageId = crypto.randomBytes(10).toString('hex').toUpperCase();
    const phoneNumber = String(message.PhoneNumbers || '').split(',')[0].trim();
    print('Message', 'Send', {
        SendHistoryId: message.SendHistoryId,
        WhatsappMessageId: whatsappMessageId,
        WhatsappFromMe: true,
        PhoneNumber: phoneNumber,
        Message: message.Message || '',
    });
    print('Message', 'Update', { WhatsappMessageId: whatsappMessageId, WhatsappFromMe: true, WhatsappUpdate: DELIVERY_ACK });
});
input.on('close', () => process.exit(0));
