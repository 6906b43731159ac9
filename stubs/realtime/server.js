// Stand-in for the game's realtime server (not part of the project): a plain socket.io v4 server on 127.0.0.1 answering the
// events of /contest/question (arena and contest rooms) and /chatroom with the JSON shapes the client reads, keeping rooms,
// players, answers, rankings and chat messages in memory; beside it the realtime REST routes (arena rankings, contest
// questions) with the game's envelope {"status":"ok","data":...}.
// Usage: node server.js [port] (else $REALTIME_PORT, else 3020); --exit-with-stdin stops it when its standard input closes.
const http = require('http');
const { Server } = require('socket.io');

const port = Number(process.argv.slice(2).find(a => /^\d+$/.test(a)) || process.env.REALTIME_PORT || 3020);
const MAX_PLAYERS = 2, MAX_QUESTIONS = 3, ROUND_SECONDS = 20, LAST_ROUND_MULTIPLY = 2, SCORE = 100, WIN_MONEY = 50;

// ---- questions: small sums, the same for everyone in a room
function makeQuestion(id) {
  const a = 1 + Math.floor(Math.random() * 9), b = 1 + Math.floor(Math.random() * 9), sum = a + b;
  const values = new Set([sum]);
  while (values.size < 4) values.add(Math.max(1, sum + Math.floor(Math.random() * 9) - 4));
  return {
    id, category: 'math', content: `${a} + ${b} = ?`, description: `${a} + ${b} = ${sum}`, provider: null,
    selections: [...values].sort((x, y) => x - y).map((v, i) => ({ order: 'ABCD'[i], content: String(v), is_correct: v === sum })),
  };
}
let nextQuestionId = 1;
// the contest's questions: one list, made at start, that every player fetches
const contestQuestions = Array.from({ length: MAX_QUESTIONS }, () => makeQuestion(nextQuestionId++))
  .map(q => ({ id: q.id, content: q.content, selections: JSON.stringify(q.selections), is_dynamic: false }));

// ---- REST
const stats = new Map(); // gcId -> arena record
function ranking(gcId) {
  const s = stats.get(gcId) || { playerGcId: gcId, nickname: '', characterId: 0, playerLevel: 0, totalScore: 0, winCount: 0, loseCount: 0 };
  const totalCount = s.winCount + s.loseCount;
  const rank = [...stats.values()].filter(o => o.totalScore > s.totalScore).length + 1;
  return { ...s, totalCount, winRate: totalCount ? s.winCount / totalCount : 0, rank };
}
const sorted = ids => ids.map(ranking).sort((x, y) => x.rank - y.rank);
const routes = {
  '/api/rankings': b => ({ worldRankings: sorted([...stats.keys()]), friendRankings: sorted((b.gcIds || []).map(Number)) }),
  '/api/rankings/player_info': b => ranking(Number(b.gcId)),
  '/UnityApp/Contests/Questions/sample_questions.json': () => contestQuestions,
};
const server = http.createServer((req, res) => {
  let body = '';
  req.on('data', c => (body += c));
  req.on('end', () => {
    const route = routes[req.url.split('?')[0]];
    let data = {};
    try { data = body ? JSON.parse(body) : {}; } catch (e) { /* not JSON: no fields */ }
    res.writeHead(route ? 200 : 404, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify(route ? { status: 'ok', data: route(data) } : { status: 'error', data: { code: 'NOT_FOUND', message: req.url } }));
  });
});
const io = new Server(server, { cors: { origin: '*' } });

// ---- /contest/question: arena (joinRoom({gcId, nickname, characterId, level}, isResume)) and contest
// (joinRoom(uid, userName, characterId, isResume)) rooms of MAX_PLAYERS; players are known by id (= gcId in the arena).
const contest = io.of('/contest/question');
const rooms = [];
let nextRoomId = 1;
const active = p => p.status !== 'left' && p.status !== 'pending';
const roomOf = id => rooms.find(r => r.status !== 'FINISHED' && r.players.some(p => p.id === id && p.status !== 'left'));
const playerIn = (room, id) => room.players.find(p => p.id === id);
const playerJson = p => ({
  id: p.id, gcId: p.id, name: p.name, status: p.status, level: p.level, characterId: p.characterId,
  numCorrect: p.numCorrect, numIncorrect: p.numIncorrect, resumeDeadline: p.resumeDeadline, money: p.money,
  winCount: (stats.get(p.id) || {}).winCount || 0, loseCount: (stats.get(p.id) || {}).loseCount || 0,
  playQuota: 10, eggTicketCount: 0, schoolId: 0, propsInfo: p.props,
});
const roomJson = r => ({ id: r.id, status: r.status, maxPlayers: MAX_PLAYERS, maxQuestions: r.maxQuestions, curQuestion: r.curQuestion, players: r.players.map(playerJson) });

function newPlayer(socket, id, name, characterId, level, arena) {
  return {
    id, name, characterId, level, socketId: socket.id, status: 'waiting', numCorrect: 0, numIncorrect: 0, streak: 0, maxAccumCorrect: 0,
    totalScore: 0, money: 0, resumeDeadline: '', answered: 0, multiply: 1, again: false,
    props: arena ? [
      { id: 1, name: 'Double', desc: 'Doubles the score of the next correct answer', skillType: 'SCORE_OPERATE', amount: 1, cdSeconds: 0, multiplicationValue: 2, validRound: 1 },
      { id: 2, name: 'Ink', desc: 'Blots the opponent\'s question', skillType: 'INTERFERENCE', amount: 1, cdSeconds: 10, multiplicationValue: 0, validRound: 1 },
    ] : [],
  };
}

function openRoom(arena, players) {
  const room = { id: `room-${nextRoomId++}`, arena, status: 'INITIAL', maxQuestions: MAX_QUESTIONS, curQuestion: 0, players, questions: [] };
  rooms.push(room);
  return room;
}

function allJoined(room) {
  room.status = 'LOADING';
  room.players.forEach(p => (p.status = 'loading'));
  while (room.arena && room.questions.length < room.maxQuestions) {
    const q = makeQuestion(nextQuestionId++);
    if (!room.questions.some(o => o.content === q.content)) room.questions.push(q);
  }
  const players = room.players.map(playerJson);
  contest.to(room.id).emit('allMemberJoined', room.arena ? { questions: room.questions, config: { lastRoundMultiply: LAST_ROUND_MULTIPLY }, players } : players);
}

function nextQuestion(room) {
  room.curQuestion++;
  room.roundStart = Date.now();
  room.players.filter(active).forEach(p => (p.status = 'answering'));
  contest.to(room.id).emit('nextQuestion', { curQuestionNum: room.curQuestion, maxQuestionNum: room.maxQuestions });
}

function checkRound(room) {
  const waiting = room.players.filter(active);
  if (room.status !== 'FIGHTING' || waiting.some(p => p.answered < room.curQuestion)) return;
  if (room.curQuestion < room.maxQuestions && waiting.length > 0) return nextQuestion(room);
  room.status = 'FINISHED';
  const best = Math.max(...room.players.map(p => p.totalScore));
  const isDraw = room.players.filter(p => p.totalScore === best).length > 1;
  const results = room.players.map(p => {
    const isWinner = !isDraw && p.totalScore === best && active(p);
    p.status = 'result';
    p.money += isWinner ? WIN_MONEY : 0;
    if (room.arena) {
      const s = stats.get(p.id) || { playerGcId: p.id, totalScore: 0, winCount: 0, loseCount: 0 };
      Object.assign(s, { nickname: p.name, characterId: p.characterId, playerLevel: p.level, totalScore: s.totalScore + p.totalScore });
      if (isWinner) s.winCount++; else if (!isDraw) s.loseCount++;
      stats.set(p.id, s);
    }
    return {
      id: p.id, gcId: p.id, isWinner, isDraw, nickname: p.name, name: p.name, characterId: p.characterId, gainMoney: isWinner ? WIN_MONEY : 0,
      numCorrect: p.numCorrect, numIncorrect: p.numIncorrect, maxAccumCorrect: p.maxAccumCorrect, totalScore: p.totalScore,
    };
  });
  contest.to(room.id).emit('showResult', results);
}

function leave(socket, id, isPending) {
  const room = roomOf(id);
  if (!room) return;
  const p = playerIn(room, id);
  if (active(p)) p.before = p.status;
  p.status = isPending ? 'pending' : 'left';
  p.resumeDeadline = isPending ? new Date(Date.now() + 60000).toISOString() : '';
  contest.to(room.id).emit('leaveRoom', playerJson(p));
  if (!isPending) socket.leave(room.id);
  if (room.status === 'INITIAL' && !isPending) room.players.splice(room.players.indexOf(p), 1);
  if (room.players.every(o => !active(o))) room.status = 'FINISHED';
  checkRound(room);
}

contest.on('connection', socket => {
  socket.on('refresh', (id, ack) => {
    const room = roomOf(id);
    if (typeof ack === 'function') ack({ room: room ? roomJson(room) : null });
  });

  socket.on('joinRoom', (who, a, b, c) => {
    const arena = typeof who === 'object' && who !== null;
    const id = arena ? who.gcId : who;
    socket.data.id = id;
    let room = roomOf(id);
    if (room) { // back in the room it was in
      const p = playerIn(room, id);
      Object.assign(p, { socketId: socket.id, resumeDeadline: '', status: p.before || 'waiting' });
      socket.join(room.id);
      socket.emit('refresh', { room: roomJson(room) });
      contest.to(room.id).emit('joinRoom', playerJson(p));
      return;
    }
    room = rooms.find(r => r.arena === arena && r.status === 'INITIAL' && r.players.length < MAX_PLAYERS) || openRoom(arena, []);
    const p = arena ? newPlayer(socket, id, who.nickname, who.characterId, who.level, true) : newPlayer(socket, id, a, b, 0, false);
    room.players.push(p);
    socket.join(room.id);
    contest.to(room.id).emit('joinRoom', playerJson(p));
    if (room.players.length === MAX_PLAYERS) allJoined(room);
  });

  socket.on('playerReady', id => {
    const room = roomOf(id);
    if (!room || room.status !== 'LOADING') return;
    playerIn(room, id).status = 'ready';
    contest.to(room.id).emit('playerReady', room.players.filter(p => p.status === 'ready').map(playerJson));
    if (room.players.filter(active).every(p => p.status === 'ready')) {
      room.status = 'FIGHTING';
      contest.to(room.id).emit('startContest');
      nextQuestion(room);
    }
  });

  socket.on('questionLoaded', id => {
    const room = roomOf(id);
    if (room) contest.to(room.id).emit('questionLoaded', playerJson(playerIn(room, id)));
  });

  socket.on('submitAnswer', (id, isCorrect, answer) => {
    const room = roomOf(id);
    if (!room || room.status !== 'FIGHTING') return;
    const p = playerIn(room, id);
    if (p.answered >= room.curQuestion) return;
    p.answered = room.curQuestion;
    const correct = isCorrect === true || isCorrect === 'true';
    let score = 0;
    if (correct) {
      p.numCorrect++;
      p.maxAccumCorrect = Math.max(p.maxAccumCorrect, ++p.streak);
      score = SCORE * p.multiply * (room.curQuestion === room.maxQuestions ? LAST_ROUND_MULTIPLY : 1);
    } else {
      p.numIncorrect++;
      p.streak = 0;
    }
    p.multiply = 1;
    p.totalScore += score;
    contest.to(room.id).emit('submitAnswer', { player: playerJson(p), answer: { qNum: room.curQuestion, isCorrect: correct, answer }, score });
    checkRound(room);
  });

  socket.on('roundTimeSync', id => {
    const room = roomOf(id);
    const elapsed = room && room.roundStart ? Math.floor((Date.now() - room.roundStart) / 1000) : 0;
    socket.emit('roundTimeSync', { remainSeconds: Math.max(0, ROUND_SECONDS - elapsed), totalSeconds: ROUND_SECONDS });
  });

  socket.on('useProp', (id, propId) => {
    const room = roomOf(id);
    const p = room && playerIn(room, id);
    const prop = p && room.status === 'FIGHTING' && p.props.find(o => o.id === propId && o.amount > 0);
    if (!prop) return socket.emit('failedToUseProp', { errMsg: 'This prop cannot be used now' });
    prop.amount--;
    if (prop.skillType === 'SCORE_OPERATE') p.multiply = prop.multiplicationValue;
    socket.emit('usePropSuccess', prop);
    if (prop.skillType === 'INTERFERENCE') socket.to(room.id).emit('propEffectReceived', prop);
  });

  socket.on('fightAgain', id => {
    const room = [...rooms].reverse().find(r => r.status === 'FINISHED' && r.players.some(p => p.id === id));
    if (!room || roomOf(id)) return;
    const p = playerIn(room, id);
    p.again = true;
    const allAccepted = room.players.every(o => o.again);
    contest.to(room.id).emit('fightAgain', { player: playerJson(p), allAccepted });
    if (!allAccepted) return;
    const again = openRoom(room.arena, room.players.map(o => {
      const n = newPlayer({ id: o.socketId }, o.id, o.name, o.characterId, o.level, room.arena);
      n.money = o.money;
      return n;
    }));
    contest.in(room.id).socketsJoin(again.id);
    contest.in(room.id).socketsLeave(room.id);
    allJoined(again);
  });

  socket.on('leaveRoom', (id, isPending) => leave(socket, id, isPending === true));

  socket.on('disconnect', () => {
    const room = socket.data.id !== undefined && roomOf(socket.data.id);
    if (room && playerIn(room, socket.data.id).socketId === socket.id) leave(socket, socket.data.id, true);
  });
});

// ---- /chatroom
const chatRooms = [
  { id: 'lobby', created: new Date().toISOString(), name: 'Lobby', owner: 'system' },
  { id: 'study', created: new Date().toISOString(), name: 'Study group', owner: 'system' },
];
const messages = new Map(chatRooms.map(r => [r.id, []]));
let nextMessageId = 1;
const reply = (ack, value) => typeof ack === 'function' && ack(value);
const notFound = roomId => ({ errMsg: `Room ${roomId} not found` });

io.of('/chatroom').on('connection', socket => {
  socket.on('getRooms', ack => reply(ack, chatRooms));
  socket.on('joinRoom', (roomId, username, ack) => {
    if (!messages.has(roomId)) return reply(ack, notFound(roomId));
    socket.join(roomId);
    reply(ack, chatRooms.find(r => r.id === roomId));
  });
  socket.on('getMessages', (roomId, ack) => reply(ack, messages.get(roomId) || []));
  socket.on('newMessage', (roomId, username, message, ack) => {
    if (!messages.has(roomId)) return reply(ack, notFound(roomId));
    const chat = { id: String(nextMessageId++), created: new Date().toISOString(), roomId, message, username };
    messages.get(roomId).push(chat);
    socket.to(roomId).emit('newMessage', chat);
    reply(ack, chat);
  });
});

if (process.argv.includes('--exit-with-stdin')) {
  process.stdin.on('end', () => process.exit(0));
  process.stdin.resume();
}
server.listen(port, '127.0.0.1', () => console.log(`realtime stand-in listening on http://127.0.0.1:${port}`));
