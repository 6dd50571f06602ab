// Stand-in for Mediana's SMS API (api.mediana.ir), which cannot be reached here. Written from
// MedianaSmsSender's call alone: POST <SendEndpoint> with the x-api-key header and the JSON body
// {recipient, otpCode, patternCode}. It sends nothing: it prints the recipient and code and appends
// them to sent.log beside this file, so a person can sign in with the code.
// Run: node stubs/mediana-sms/server.js   (PORT=5090, SEND_ENDPOINT=/sms/v1/send/otp, API_KEY: when set, the key must match)
const http = require('http');
const fs = require('fs');
const path = require('path');

const port = Number(process.env.PORT || 5090);
const endpoint = process.env.SEND_ENDPOINT || '/sms/v1/send/otp';
const apiKey = process.env.API_KEY || '';
const logFile = path.join(__dirname, 'sent.log');

http.createServer((req, res) => {
  let body = '';
  req.on('data', chunk => (body += chunk));
  req.on('end', () => {
    const answer = (status, json) => {
      res.writeHead(status, { 'Content-Type': 'application/json' });
      res.end(JSON.stringify(json));
    };
    if (req.method !== 'POST' || req.url !== endpoint) return answer(404, { error: 'unknown endpoint' });
    const key = req.headers['x-api-key'];
    if (!key || (apiKey && key !== apiKey)) return answer(401, { error: 'missing or wrong x-api-key' });
    let message;
    try { message = JSON.parse(body); } catch { return answer(400, { error: 'body is not JSON' }); }
    if (!message.recipient || !message.otpCode) return answer(400, { error: 'recipient and otpCode are required' });

    const line = `${new Date().toISOString()} recipient=${message.recipient} code=${message.otpCode} pattern=${message.patternCode}`;
    console.log(line);
    fs.appendFileSync(logFile, line + '\n');
    answer(200, { status: 'sent' });
  });
}).listen(port, '127.0.0.1', () => console.log(`Mediana SMS stand-in on http://127.0.0.1:${port}${endpoint}`));
