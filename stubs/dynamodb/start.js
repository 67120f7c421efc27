// Stand-in for the DynamoDB server, written for this project: starts the npm package dynalite
// (in memory) on 127.0.0.1 and creates every table of src/tables.json by plain CreateTable calls
// to itself, then prints "dynamodb ready on 127.0.0.1:PORT" and keeps running.
//
// Port: first argument, else DYNAMODB_PORT, else the port of AWS_ENDPOINT_URL_DYNAMODB, else 8000.
// Port 0 picks a free port (the ready line tells which).
'use strict'

var http = require('http')
var path = require('path')
var fs = require('fs')
var dynalite = require('dynalite')

function pickPort () {
  if (process.argv[2] != null) return Number(process.argv[2])
  if (process.env.DYNAMODB_PORT) return Number(process.env.DYNAMODB_PORT)
  var url = process.env.AWS_ENDPOINT_URL_DYNAMODB
  if (url) {
    var m = /:(\d+)\/?$/.exec(url)
    if (m) return Number(m[1])
  }
  return 8000
}

var host = '127.0.0.1'
var port = pickPort()
var tables = JSON.parse(fs.readFileSync(path.join(__dirname, '..', '..', 'src', 'tables.json'), 'utf8'))

// One DynamoDB JSON-protocol call. dynalite checks the Authorization header's shape (AWS4-,
// Credential with five parts, SignedHeaders, Signature, and a date header), not the signature.
function call (target, body, cb) {
  var data = JSON.stringify(body)
  var now = new Date().toISOString().replace(/[-:]/g, '').replace(/\.\d+/, '')
  var day = now.slice(0, 8)
  var req = http.request({
    host: host,
    port: port,
    method: 'POST',
    path: '/',
    headers: {
      'Content-Type': 'application/x-amz-json-1.0',
      'Content-Length': Buffer.byteLength(data),
      'X-Amz-Target': 'DynamoDB_20120810.' + target,
      'X-Amz-Date': now,
      'Authorization': 'AWS4-HMAC-SHA256 Credential=local/' + day + '/us-east-1/dynamodb/aws4_request, ' +
        'SignedHeaders=content-type;host;x-amz-date;x-amz-target, Signature=0',
    },
  }, function (res) {
    var chunks = []
    res.on('data', function (c) { chunks.push(c) })
    res.on('end', function () {
      var text = Buffer.concat(chunks).toString('utf8')
      if (res.statusCode !== 200) return cb(new Error(target + ' ' + res.statusCode + ': ' + text))
      cb(null, JSON.parse(text))
    })
  })
  req.on('error', cb)
  req.end(data)
}

// Creates table i, then waits until it is ACTIVE, then goes on with the next.
function createAll (i, cb) {
  if (i >= tables.length) return cb(null)
  call('CreateTable', tables[i], function (err) {
    if (err) return cb(err)
    waitActive(tables[i].TableName, 0, function (err) {
      if (err) return cb(err)
      createAll(i + 1, cb)
    })
  })
}

function waitActive (name, tries, cb) {
  call('DescribeTable', { TableName: name }, function (err, res) {
    if (err) return cb(err)
    if (res.Table.TableStatus === 'ACTIVE') return cb(null)
    if (tries > 200) return cb(new Error(name + ' did not become ACTIVE'))
    setTimeout(function () { waitActive(name, tries + 1, cb) }, 10)
  })
}

var server = dynalite({ createTableMs: 0, deleteTableMs: 0, updateTableMs: 0 })

server.on('error', function (err) {
  console.error('dynamodb failed: ' + err.message)
  process.exit(1)
})

server.listen(port, host, function () {
  port = server.address().port
  createAll(0, function (err) {
    if (err) {
      console.error('dynamodb failed: ' + err.message)
      process.exit(1)
    }
    console.log('dynamodb ready on ' + host + ':' + port)
  })
})

function stop () {
  process.exit(0)
}
process.on('SIGINT', stop)
process.on('SIGTERM', stop)
