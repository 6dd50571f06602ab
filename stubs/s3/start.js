// Stand-in for Amazon S3, which cannot be reached here: starts the npm package s3rver on 127.0.0.1
// with the bucket made, keeping objects in ./data beside this file. Objects are served at
// http://127.0.0.1:<PORT>/<BUCKET>/<key>.
// Run: (cd stubs/s3 && npm install && node start.js)   (PORT=4568, BUCKET=pottery)
const path = require('path');
const S3rver = require('s3rver');

const port = Number(process.env.PORT || 4568);
const bucket = process.env.BUCKET || 'pottery';

const server = new S3rver({
  address: '127.0.0.1',
  port,
  silent: false,
  directory: path.join(__dirname, 'data'),
  configureBuckets: [{ name: bucket }]
});

// AWSSDK.S3 sends PutObject bodies aws-chunked (x-amz-content-sha256: STREAMING-AWS4-HMAC-SHA256-PAYLOAD).
// S3 stores only the chunks' data and serves it without that encoding; s3rver would keep the framing, so
// strip it before s3rver reads the body, and the encoding from the answer.
server.middleware.unshift(async (ctx, next) => {
  if (ctx.get('x-amz-content-sha256') === 'STREAMING-AWS4-HMAC-SHA256-PAYLOAD') {
    const raw = Buffer.concat(await ctx.req.toArray());
    const data = [];
    for (let at = 0; at < raw.length;) {
      const lineEnd = raw.indexOf('\r\n', at);
      const size = parseInt(raw.toString('latin1', at, lineEnd).split(';')[0], 16);
      if (!size) break;
      data.push(raw.subarray(lineEnd + 2, lineEnd + 2 + size));
      at = lineEnd + 2 + size + 2;
    }
    ctx.req = Buffer.concat(data);
  }
  await next();
  if (ctx.response.get('Content-Encoding') === 'aws-chunked') ctx.remove('Content-Encoding');
});

server.run().then(() => console.log(`s3rver on http://127.0.0.1:${port}, bucket '${bucket}'`));
