// S3 on this machine for the snapshot upload: @20minutes/s3rver, the s3rver fork that decodes the SDK's aws-chunked
// uploads, on 127.0.0.1:4568 with the bucket storage. Its access key and secret are both S3RVER.
// Usage: node start.js [folder of the stored objects, ./data by default]
const S3rver = require('@20minutes/s3rver');

new S3rver({ address: '127.0.0.1', port: 4568, directory: process.argv[2] || './data', configureBuckets: [{ name: 'storage' }] })
  .run()
  .then(() => console.log('S3 listening on 127.0.0.1:4568'));
