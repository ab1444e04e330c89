// Stand-in for a MongoDB server, in memory, answering only the commands that Common.Mongo's calls send.
// Usage: node stubs/mongo-server.js [port]; listens on 127.0.0.1 (port 27017 when none is given).
const net = require('net');
const { BSON, Long } = require('bson');
const { Query } = require('mingo');

const collections = {};
const read = (buf, at) => BSON.deserialize(buf.subarray(at, at + buf.readInt32LE(at)));

function run(cmd) {
    const name = Object.keys(cmd)[0];
    if (/^(hello|ismaster)$/i.test(name))
        return { ismaster: true, isWritablePrimary: true, helloOk: true, minWireVersion: 0, maxWireVersion: 17, ok: 1 };
    const ns = `${cmd.$db}.${cmd[name]}`, docs = (collections[ns] ??= []);
    const found = (filter) => new Query(filter).find(docs).all();
    let n = 0, nModified = 0;
    switch (name) {
        case 'insert':
            docs.push(...cmd.documents);
            return { n: cmd.documents.length, ok: 1 };
        case 'find':
            return { cursor: { firstBatch: found(cmd.filter).slice(0, Math.abs(cmd.limit) || undefined), id: Long.ZERO, ns }, ok: 1 };
        case 'update':
            for (const { q, u } of cmd.updates) {
                const [old] = found(q);
                if (!old) continue;
                const doc = Object.assign({ _id: old._id }, u, { _id: old._id });
                n++;
                if (Buffer.compare(BSON.serialize(doc), BSON.serialize(old))) {
                    docs[docs.indexOf(old)] = doc;
                    nModified++;
                }
            }
            return { n, nModified, ok: 1 };
        case 'delete':
            for (const { q, limit } of cmd.deletes) {
                for (const doc of found(q).slice(0, limit ? 1 : undefined)) {
                    docs.splice(docs.indexOf(doc), 1);
                    n++;
                }
            }
            return { n, ok: 1 };
        default:
            return { ok: 0, errmsg: `no such command: '${name}'` };
    }
}

// Answers an OP_QUERY (2004) with an OP_REPLY (1), an OP_MSG (2013) with an OP_MSG.
function answer(msg) {
    let cmd = {}, head;
    if (msg.readInt32LE(12) === 2004) {
        cmd = read(msg, msg.indexOf(0, 20) + 9);
        head = Buffer.alloc(36);
        head.writeInt32LE(1, 12);
        head.writeInt32LE(1, 32);
    } else {
        const sequences = {};
        for (let at = 20; at < msg.length; at += 1 + msg.readInt32LE(at + 1)) {
            if (msg[at] === 0) {
                cmd = read(msg, at + 1);
                continue;
            }
            const end = msg.indexOf(0, at + 5), docs = (sequences[msg.toString('utf8', at + 5, end)] = []);
            for (let p = end + 1; p < at + 1 + msg.readInt32LE(at + 1); p += msg.readInt32LE(p)) docs.push(read(msg, p));
        }
        Object.assign(cmd, sequences);
        head = Buffer.alloc(21);
        head.writeInt32LE(2013, 12);
    }
    const reply = BSON.serialize(run(cmd));
    head.writeInt32LE(head.length + reply.length, 0);
    head.writeInt32LE(msg.readInt32LE(4), 8);
    return Buffer.concat([head, reply]);
}

const server = net.createServer((socket) => {
    let pending = Buffer.alloc(0);
    socket.on('data', (chunk) => {
        pending = Buffer.concat([pending, chunk]);
        while (pending.length >= 4 && pending.length >= pending.readInt32LE(0)) {
            socket.write(answer(pending.subarray(0, pending.readInt32LE(0))));
            pending = pending.subarray(pending.readInt32LE(0));
        }
    });
    socket.on('error', () => {});
});
server.listen(Number(process.argv[2] || 27017), '127.0.0.1',
    () => console.log(`mongo-server stub listening on 127.0.0.1:${server.address().port}`));
